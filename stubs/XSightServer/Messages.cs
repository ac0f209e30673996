// Stand-in for the XSight server: its side of the agent's XSight messages (ids 240-246), in the
// wire layouts the agent's Messengers/Messages write and read.
using Dratavo.Comm.Protocol;
using Newtonsoft.Json.Linq;

namespace XSightServer;

/// <summary>
/// The id byte follows the base payload, as in the agent's BaseXSightMsg.
/// </summary>
public class XSightMsg : Message
{
    public byte id { get; set; }

    public XSightMsg(int type) : base(type)
    {
    }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        writer.Write(id);
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        id = reader.ReadByte();
    }
}

/// <summary>
/// Both ways: [serverUrl][jsonString][deviceId]. The agent's JSON is DeviceConnectMsgJson, the
/// server's an AuthReply.
/// </summary>
public class DeviceConnectMsg : XSightMsg
{
    public string? serverUrl { get; set; } = "";
    public string? jsonString { get; set; } = "";
    public string? deviceId { get; set; } = "";

    public DeviceConnectMsg() : base(MessageType.DEVICE_CONNECT)
    {
    }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        writer.Write(serverUrl);
        writer.Write(jsonString);
        writer.Write(deviceId);
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        serverUrl = reader.ReadDratavoString();
        jsonString = reader.ReadDratavoString();
        deviceId = reader.ReadDratavoString();
    }
}

/// <summary>
/// Read in the agent's layout; the acknowledgement written back is the header only.
/// </summary>
public class DeviceInfoMsg : XSightMsg
{
    public long versionCode { get; set; }
    public string? deviceId { get; set; }
    public short offset { get; set; }
    public long timeStart { get; set; }
    public string? model { get; set; }
    public string? manufacturer { get; set; }
    public string? carrier { get; set; }
    public long internalStorage { get; set; }
    public long systemStorage { get; set; }
    public string? osVersion { get; set; }
    public int batterySize { get; set; }

    public DeviceInfoMsg() : base(MessageType.DEVICE_INFO)
    {
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        versionCode = reader.ReadInt64();
        deviceId = reader.ReadDratavoString();
        offset = reader.ReadInt16();
        timeStart = reader.ReadInt64();
        model = reader.ReadDratavoString();
        manufacturer = reader.ReadDratavoString();
        carrier = reader.ReadDratavoString();
        internalStorage = reader.ReadInt64();
        systemStorage = reader.ReadInt64();
        osVersion = reader.ReadDratavoString();
        batterySize = reader.ReadInt32();
    }
}

/// <summary>
/// Read in the agent's upload layout (header, then the five sections when flags is nonzero);
/// written back as the answer [status][configId][config].
/// </summary>
public class CookedDataMsg : XSightMsg
{
    public long versionCode { get; set; }
    public string? deviceId { get; set; }
    public string? configId { get; set; } = "";
    public short timeOffset { get; set; }
    public uint flags { get; set; }
    public long timeStart { get; set; }
    public long timeEnd { get; set; }
    public string? batteryId { get; set; }
    public List<(string name, List<JObject> entries)> sections { get; } = new();

    public int status { get; set; }
    public string? config { get; set; } = "";

    public CookedDataMsg() : base(MessageType.COOK_DATA)
    {
    }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        writer.Write(status);
        writer.Write(configId);
        writer.Write(config);
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        versionCode = reader.ReadInt64();
        deviceId = reader.ReadDratavoString();
        configId = reader.ReadDratavoString();
        timeOffset = reader.ReadInt16();
        flags = reader.ReadUInt32();
        timeStart = reader.ReadInt64();
        timeEnd = reader.ReadInt64();
        batteryId = reader.ReadDratavoString();
        if (flags == 0)
        {
            return;
        }
        sections.Add(("deviceData", ReadList(reader, ReadDeviceData)));
        sections.Add(("smartBattery", ReadList(reader, ReadSmartBattery)));
        sections.Add(("appData", ReadList(reader, ReadAppData)));
        sections.Add(("appEvents", ReadList(reader, ReadAppEvents).SelectMany(it => it).ToList()));
        sections.Add(("location", ReadList(reader, ReadLocation)));
    }

    private static List<T> ReadList<T>(DratavoStreamReader reader, Func<DratavoStreamReader, T> read)
    {
        var count = reader.ReadInt32();
        var list = new List<T>(count);
        for (var i = 0; i < count; i++)
        {
            list.Add(read(reader));
        }
        return list;
    }

    // Durations arrive in seconds and storage, traffic and sizes in KiB, as the agent rounds them.
    private static JObject ReadDeviceData(DratavoStreamReader r) => new()
    {
        ["startTime"] = r.ReadInt64(),
        ["roamingDurationSec"] = r.ReadInt16(),
        ["temperature"] = r.ReadByte(),
        ["chargePattern"] = r.ReadInt16(),
        ["chargeType"] = r.ReadInt16(),
        ["level"] = r.ReadByte(),
        ["totalDischarge"] = r.ReadByte(),
        ["batteryHealth"] = r.ReadInt32(),
        ["totalDischargeTimeSec"] = r.ReadInt16(),
        ["freeStorageKiB"] = r.ReadInt32(),
    };

    private static JObject ReadSmartBattery(DratavoStreamReader r) => new()
    {
        ["startTime"] = r.ReadInt64(),
        ["mfgBatteryId"] = r.ReadDratavoString(),
        ["dischargeLevel"] = r.ReadInt16(),
        ["dischargeTimeSec"] = r.ReadInt16(),
        ["chargeGain"] = r.ReadInt16(),
        ["currentCapacity"] = r.ReadInt16(),
        ["cycleCount"] = r.ReadInt32(),
        ["chargeLevel"] = r.ReadByte(),
        ["removeCount"] = r.ReadByte(),
    };

    private static JObject ReadAppData(DratavoStreamReader r) => new()
    {
        ["startTime"] = r.ReadInt64(),
        ["packageName"] = r.ReadDratavoString(),
        ["connectionTypeId"] = r.ReadByte(),
        ["appDrain"] = r.ReadByte(),
        ["foregroundTimeSec"] = r.ReadInt16(),
        ["visitCount"] = r.ReadByte(),
        ["downloadKiB"] = r.ReadInt32(),
        ["uploadKiB"] = r.ReadInt32(),
    };

    private static List<JObject> ReadAppEvents(DratavoStreamReader r)
    {
        var periodStart = r.ReadInt64();
        return ReadList(r, it => new JObject
        {
            ["periodStart"] = periodStart,
            ["packageName"] = it.ReadDratavoString(),
            ["appName"] = it.ReadDratavoString(),
            ["versionName"] = it.ReadDratavoString(),
            ["eventTime"] = it.ReadInt64(),
            ["eventType"] = it.ReadInt32(),
            ["isSystem"] = it.ReadBoolean(),
            ["isBrowser"] = it.ReadBoolean(),
            ["appStorageKiB"] = it.ReadInt32(),
        });
    }

    private static JObject ReadLocation(DratavoStreamReader r)
    {
        var entry = new JObject
        {
            ["collectedDate"] = r.ReadInt64(),
            ["latitude"] = r.ReadDouble(),
            ["longitude"] = r.ReadDouble(),
        };
        if (r.ReadBoolean())
        {
            entry["networkGen"] = r.ReadByte();
            entry["signalStrength"] = r.ReadByte();
            entry["isRoaming"] = r.ReadBoolean();
        }
        if (r.ReadBoolean())
        {
            entry["ssid"] = r.ReadDratavoString();
            // Util.ParseBssid packs the six bytes of the MAC address into an Int64.
            var bssid = r.ReadInt64();
            entry["bssid"] = string.Join(":", Enumerable.Range(0, 6).Select(i => (bssid >> (8 * (5 - i)) & 0xff).ToString("x2")));
            entry["wifiSignalStrength"] = r.ReadByte();
        }
        return entry;
    }
}

/// <summary>
/// Both ways: [messageType][payload]. 0x1 carries ConfigSyncMsg JSON, 0x2 Live View JSON.
/// </summary>
public class DeviceMuxMsg : XSightMsg
{
    public const int CONFIG = 0x1;
    public const int LIVE_VIEW = 0x2;

    public int messageType { get; set; }
    public string? payload { get; set; } = "";

    public DeviceMuxMsg() : base(MessageType.DEVICE_MUX)
    {
    }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        writer.Write(messageType);
        writer.Write(payload);
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        messageType = reader.ReadInt32();
        payload = reader.ReadDratavoString();
    }
}

public class WatchlistNoticeMsg : XSightMsg
{
    public string? deviceId { get; set; }
    public int flags { get; set; }
    public int batteryDischargeRate { get; set; }
    public int memoryUsage { get; set; }
    public int storageUsage { get; set; }
    public int deviceDrop { get; set; }

    public WatchlistNoticeMsg() : base(MessageType.WATCHLIST_NOTICE)
    {
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        deviceId = reader.ReadDratavoString();
        flags = reader.ReadInt32();
        batteryDischargeRate = reader.ReadInt32();
        memoryUsage = reader.ReadInt32();
        storageUsage = reader.ReadInt32();
        deviceDrop = reader.ReadInt32();
    }
}

/// <summary>
/// Both ways: the agent sends a socket's inputJson, the server answers with its outputJson.
/// </summary>
public class SmartInfoMsg : XSightMsg
{
    public string? deviceId { get; set; }
    public int offset { get; set; }
    public string? packageName { get; set; }
    public long versionCode { get; set; }
    public string? inputJson { get; set; }
    public long time { get; set; }
    public string? outputJson { get; set; }

    public SmartInfoMsg() : base(MessageType.SMART_INFO)
    {
    }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        writer.Write(deviceId);
        writer.Write(offset);
        writer.Write(packageName);
        writer.Write(versionCode);
        writer.Write(inputJson);
        writer.Write(time);
        writer.Write(outputJson);
    }

    protected override void DeserializePayload(DratavoStreamReader reader)
    {
        base.DeserializePayload(reader);
        deviceId = reader.ReadDratavoString();
        offset = reader.ReadInt32();
        packageName = reader.ReadDratavoString();
        versionCode = reader.ReadInt64();
        inputJson = reader.ReadDratavoString();
        time = reader.ReadInt64();
        outputJson = reader.ReadDratavoString();
    }
}
