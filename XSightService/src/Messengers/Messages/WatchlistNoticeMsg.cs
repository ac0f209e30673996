using Dratavo.Comm.Protocol;

namespace XSightService.Messengers.Messages;

/// <summary>
/// The breached watchlists as bit flags, with the value that breached each one. Read and written
/// in the same order.
/// </summary>
public class WatchlistNoticeMsg : BaseXSightMsg
{
    public string deviceId { get; set; } = "";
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
        // The base fields come first on the wire, so they must be read before this class's fields,
        // just as SerializePayload writes them.
        base.DeserializePayload(reader);
        // A null string becomes empty, so deviceId is never null after reading.
        deviceId = reader.ReadDratavoString() ?? "";
        flags = reader.ReadInt32();
        batteryDischargeRate = reader.ReadInt32();
        memoryUsage = reader.ReadInt32();
        storageUsage = reader.ReadInt32();
        deviceDrop = reader.ReadInt32();
    }

    protected override void SerializePayload(DratavoStreamWriter writer)
    {
        base.SerializePayload(writer);
        // Adding a field means writing and reading it at the same position in both methods.
        writer.WriteDratavoString(deviceId);
        writer.Write(flags);
        writer.Write(batteryDischargeRate);
        writer.Write(memoryUsage);
        writer.Write(storageUsage);
        writer.Write(deviceDrop);
    }
}
