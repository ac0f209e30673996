using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using DataStore;
using DataStore.CollectorRaws;
using DataStore.Constants;
using DataStore.GlobalSettingsRaws;
using DataStore.Utils;
using Dratavo.Comm.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XSightService.Configuration.Models;
using XSightService.Controllers;
using XSightService.Model;
using XSightService.Utils;

namespace XSight.Tests;

/// <summary>
/// The agent's controller started against an in-test XSight server on the comm library's framing.
/// The server authenticates the device, answers the first config sync with the given configs and
/// each cooked upload with cookReply, and keeps every frame it gets.
/// </summary>
internal sealed class AgentRig : IDisposable
{
    public const string DEVICE_ID = "TEST-DEVICE-1";
    public const long COLLECTOR_PERIOD = 3600000L;
    public const long COOKER_PERIOD = 3 * COLLECTOR_PERIOD;
    private static readonly string DEVICE_FILE = Path.Combine(Path.GetTempPath(), $"xsight-test-device-{Environment.ProcessId}.json");
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);
    private readonly BlockingCollection<(int type, byte[] body)> frames = new();
    private readonly string? pdbBefore;
    private Stream? stream;
    private string? config;
    public int cookReply = 2;
    public readonly XSightController controller = new();

    /// <summary>
    /// The stand-ins read a copy of stubs/device.json, which tests may edit. Its paths relative to
    /// the service's working folder are made absolute.
    /// </summary>
    [ModuleInitializer]
    internal static void UseDeviceFileCopy()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "XSight.sln"))) dir = dir.Parent!;
        File.WriteAllText(DEVICE_FILE, File.ReadAllText(Path.Combine(dir.FullName, "stubs", "device.json"))
            .Replace("\"Programs/", $"\"{dir.FullName}/stubs/device-agent/Programs/"));
        Environment.SetEnvironmentVariable("XSIGHT_DEVICE_FILE", DEVICE_FILE);
    }

    public static JObject Device => JObject.Parse(File.ReadAllText(DEVICE_FILE));

    public static void EditDevice(Action<JObject> edit)
    {
        var device = Device;
        edit(device);
        File.WriteAllText(DEVICE_FILE, device.ToString());
    }

    public AgentRig(bool authenticate = true, params (string name, string value)[] prof)
    {
        DatabaseUtils.MigrateXSightDatabase();
        DatabaseUtils.WipeAllTables();
        listener.Start();
        pdbBefore = File.Exists(Constant.PATH_PDB_FILE) ? File.ReadAllText(Constant.PATH_PDB_FILE) : null;
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Constant.PATH_PDB_FILE))!);
        File.WriteAllText(Constant.PATH_PDB_FILE, $"[Device]\nDeviceID={DEVICE_ID}\n[XSight]\nToken=test\n" +
                                                  $"serveraddresses=127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}\n");
        config = Config("1", prof);
        Task.Run(() => Serve(authenticate));
        controller.Start();
        // The next cook is scheduled last of all the config's work.
        Wait(() => authenticate ? NextCookTime() != null : controller.messenger!.IsConnected());
    }

    /// <summary>
    /// A config sync reply with a profile (the sample's values, overridden by prof) and a cook
    /// config, each under a config id that ends with version.
    /// </summary>
    public static string Config(string version, params (string name, string value)[] prof)
    {
        var values = new Dictionary<string, string>
        {
            ["profileName"] = "Test profile", ["collectorsPeriod"] = "60", ["uploadCellular"] = "false",
            ["appStorageChange"] = "500", ["batteryDepletionPerHour"] = "10", ["availableStorage"] = "85",
            ["availableMemory"] = "80", ["deviceDrop"] = "2"
        };
        foreach (var (name, value) in prof) values[name] = value;
        JArray Obj(Dictionary<string, string> it) => new(it.Select(pair => new JObject { ["name"] = pair.Key, ["value"] = pair.Value }));
        return new JObject
        {
            ["cDiff"] = new JArray(
                new JObject { ["cId"] = "prof-" + version, ["type"] = "prof", ["op"] = "add", ["obj"] = Obj(values) },
                new JObject { ["cId"] = "cookCfg-" + version, ["type"] = "cookCfg", ["op"] = "add",
                    ["obj"] = Obj(new() { ["cookersPeriod"] = "180", ["cookedMsgSendPeriod"] = "30" }) })
        }.ToString();
    }

    public static string? NextCookTime()
    {
        using var db = new XSightDbContext();
        return db.GlobalSettingsRaws.Get(GlobalSettingsKeys.NEXT_COOKER_TIME);
    }

    public void ApplyConfig(string json) => controller.OnXSightConfigReceive(JsonConvert.DeserializeObject<ConfigSyncMsg>(json)!);

    /// <summary>
    /// Collects the collector period that ended last.
    /// </summary>
    public long Collect()
    {
        var end = Util.GetPassedWholeTime(COLLECTOR_PERIOD);
        DbUtil.SetCollectorLastRun(end - COLLECTOR_PERIOD);
        controller.DoCollection();
        return end;
    }

    private void Serve(bool authenticate)
    {
        try
        {
            using var client = listener.AcceptTcpClient();
            stream = client.GetStream();
            while (true)
            {
                var header = new byte[8];
                stream.ReadExactly(header);
                var body = new byte[BitConverter.ToInt32(header, 0) - 4];
                stream.ReadExactly(body);
                var type = BitConverter.ToInt32(header, 4);
                var reader = new DratavoStreamReader(new MemoryStream(body));
                var id = reader.ReadByte();
                if (type == MessageType.DEVICE_CONNECT && authenticate)
                    Send(type, w => { w.Write(id); w.Write(""); w.Write("{\"status\":1,\"error\":0}"); w.Write(DEVICE_ID); });
                else if (type == MessageType.DEVICE_MUX && reader.ReadInt32() == 1)
                    Send(type, w => { w.Write(id); w.Write(1); w.Write(config ?? "{\"cDiff\":[]}"); config = null; });
                else if (type == MessageType.COOK_DATA)
                    Send(type, w => { w.Write(id); w.Write(cookReply); w.Write(""); w.Write(""); });
                frames.Add((type, body));
            }
        }
        catch (IOException)
        {
            // The agent hung up.
        }
    }

    public void Send(int type, Action<DratavoStreamWriter> payload)
    {
        var body = new MemoryStream();
        using (var writer = new DratavoStreamWriter(body)) payload(writer);
        lock (frames)
        {
            stream!.Write(BitConverter.GetBytes((int)body.Length + 4));
            stream.Write(BitConverter.GetBytes(type));
            stream.Write(body.ToArray());
        }
    }

    /// <summary>
    /// The payload, after its id, of the next frame of that type; frames of other types before it
    /// are dropped.
    /// </summary>
    public DratavoStreamReader? Take(int type, int timeoutMillis = 10000)
    {
        while (frames.TryTake(out var frame, timeoutMillis))
        {
            if (frame.type == type) return new DratavoStreamReader(new MemoryStream(frame.body, 1, frame.body.Length - 1));
        }
        return null;
    }

    public static void Wait(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException();
            Thread.Sleep(20);
        }
    }

    public void Dispose()
    {
        controller.Stop();
        listener.Stop();
        if (pdbBefore == null) File.Delete(Constant.PATH_PDB_FILE);
        else File.WriteAllText(Constant.PATH_PDB_FILE, pdbBefore);
    }
}

/// <summary>
/// A CookedDataMsg upload read back section by section, as the server reads it.
/// </summary>
internal sealed class CookedUpload
{
    public readonly int flags;
    public readonly long timeStart, timeEnd;
    public readonly List<(int level, int discharge, int health, int dischargeSec, int freeKiB)> device = new();
    public readonly List<(string? id, int dischargeLevel, int gain, int cycles, int level)> smart = new();
    public readonly List<(string? package, int downloadKiB)> apps = new();
    public readonly List<(string? package, int type)> events = new();
    public readonly List<(double lat, double lon)> locations = new();

    public CookedUpload(DratavoStreamReader r)
    {
        r.ReadInt64();
        r.ReadDratavoString();
        r.ReadDratavoString();
        r.ReadInt16();
        flags = (int)r.ReadUInt32();
        timeStart = r.ReadInt64();
        timeEnd = r.ReadInt64();
        r.ReadDratavoString();
        if (flags == 0) return;
        Repeat(r, () =>
        {
            r.ReadInt64(); r.ReadInt16(); r.ReadByte(); r.ReadInt16(); r.ReadInt16();
            device.Add((r.ReadByte(), r.ReadByte(), r.ReadInt32(), r.ReadInt16(), r.ReadInt32()));
        });
        Repeat(r, () =>
        {
            r.ReadInt64();
            var id = r.ReadDratavoString();
            var dischargeLevel = r.ReadInt16();
            r.ReadInt16();
            var gain = r.ReadInt16();
            r.ReadInt16();
            smart.Add((id, dischargeLevel, gain, r.ReadInt32(), r.ReadByte()));
            r.ReadByte();
        });
        Repeat(r, () =>
        {
            r.ReadInt64();
            var package = r.ReadDratavoString();
            r.ReadBytes(5);
            apps.Add((package, r.ReadInt32()));
            r.ReadInt32();
        });
        Repeat(r, () =>
        {
            r.ReadInt64();
            Repeat(r, () =>
            {
                var package = r.ReadDratavoString();
                r.ReadDratavoString(); r.ReadDratavoString(); r.ReadInt64();
                events.Add((package, r.ReadInt32()));
                r.ReadBytes(6);
            });
        });
        Repeat(r, () =>
        {
            r.ReadInt64();
            locations.Add((r.ReadDouble(), r.ReadDouble()));
            if (r.ReadBoolean()) r.ReadBytes(3);
            if (r.ReadBoolean()) { r.ReadDratavoString(); r.ReadBytes(9); }
        });
    }

    private static void Repeat(DratavoStreamReader r, Action read)
    {
        for (var count = r.ReadInt32(); count > 0; count--) read();
    }
}

[Collection("Database")]
public class CookingTests
{
    [Fact]
    public void ManualCookSendsTheSectionsOfTheCollectedRowsAndStatus2MarksSuccess()
    {
        using var rig = new AgentRig();
        var end = rig.Collect();
        using (var db = new XSightDbContext())
            db.BatteryRaws.Insert(new BatteryRaw(end - 15L * 24 * AgentRig.COLLECTOR_PERIOD, 90, 45000, 0, 1));
        rig.controller.ManualCook();

        var upload = new CookedUpload(rig.Take(MessageType.COOK_DATA)!);
        var device = AgentRig.Device;
        Assert.Equal((end - AgentRig.COOKER_PERIOD, end), (upload.timeStart, upload.timeEnd));
        Assert.Equal(0x1f, upload.flags);
        var battery = device["battery"]!;
        Assert.Equal(100 * (int)battery["remainingCapacityInMilliwattHours"]! / (int)battery["fullChargeCapacityInMilliwattHours"]!, upload.device[0].level);
        Assert.Equal(10000 * (int)battery["fullChargeCapacityInMilliwattHours"]! / (int)battery["designCapacityInMilliwattHours"]!, upload.device[0].health);
        Assert.Equal((int)(((long)device["wmi"]!["root\\CIMV2"]!["Win32_LogicalDisk"]![0]!["FreeSpace"]! + 512) / 1024), upload.device[0].freeKiB);
        Assert.Equal(device["smartBatterySockets"]![0]!["btyInfo"]!.Select(it => (string)it["id"]!), upload.smart.Select(it => it.id));
        Assert.Contains(upload.apps, it => it.package == "microsoft.windowscalculator_8wekyb3d8bbwe" && it.downloadKiB == 200);
        // The first cook lists the apps present at enrolment, with the unknown and system entries.
        Assert.All(upload.events, it => Assert.Equal(1, it.type));
        Assert.Contains(upload.events, it => it.package == "system");
        Assert.Equal(((double)device["location"]!["latitude"]!, (double)device["location"]!["longitude"]!), upload.locations.Single());

        AgentRig.Wait(() => DbUtil.GetCookStatus() == CookStatusStrings.SUCCESS);
        Assert.Equal(end, DbUtil.GetCookerLastRun());
        Assert.True(DbUtil.GetLastUploadTime() > 0);
        using (var db = new XSightDbContext())
        {
            Assert.True(int.Parse(db.GlobalSettingsRaws.Get(GlobalSettingsKeys.COOKER_LAST_UPLOAD_SIZE)) > 0);
            Assert.All(db.BatteryRaws.GetAll(), it => Assert.Equal(end, it.time));
        }
    }

    [Fact]
    public void LateCookOnReconnectAndStatus1CheckIn()
    {
        using var rig = new AgentRig();
        var end = rig.Collect();
        rig.cookReply = 1;
        // Ten minutes past the time the next cook was due at the latest.
        DbUtil.SetCookerLastRun(Util.GetCurrentTimeMillis - AgentRig.COOKER_PERIOD - Util.GetMillisFromMin(40));
        XSightService.Managers.EventBus.Post(new CommStatusMsg(true, true));

        Assert.Equal(end, new CookedUpload(rig.Take(MessageType.COOK_DATA)!).timeEnd);
        Assert.NotNull(rig.Take(MessageType.DEVICE_MUX));
        Assert.Equal(CookStatusStrings.CAN_COOK, DbUtil.GetCookStatus());

        // Past the 15 minutes the agent is not late any more, only absent.
        DbUtil.SetCookerLastRun(Util.GetCurrentTimeMillis - AgentRig.COOKER_PERIOD - Util.GetMillisFromMin(60));
        XSightService.Managers.EventBus.Post(new CommStatusMsg(true, true));
        Assert.Null(rig.Take(MessageType.COOK_DATA, 300));
    }

    [Fact]
    public void ScheduledCookFallsInTheDeliveryWindow()
    {
        using var rig = new AgentRig();
        var nextWhole = Util.GetNextWholeTime(AgentRig.COOKER_PERIOD);
        var next = long.Parse(AgentRig.NextCookTime()!);
        Assert.InRange(next, nextWhole, nextWhole + Util.GetMillisFromMin(30) - 1);
    }

    [Fact]
    public void EachRefusalSetsItsStatus()
    {
        using (var unauthenticated = new AgentRig(false))
        {
            unauthenticated.controller.isOiRunning = true;
            Assert.Equal(CookStatusStrings.NOT_AUTHENTICATED, Cook(unauthenticated));
        }

        using var rig = new AgentRig();
        // Nothing collected yet.
        Assert.StartsWith(CookStatusStrings.DATA_UNAVAILABLE_TO_COOK, Cook(rig));
        rig.Collect();
        Cook(rig);
        Assert.NotNull(rig.Take(MessageType.COOK_DATA));
        AgentRig.Wait(() => DbUtil.GetCookStatus() == CookStatusStrings.SUCCESS);
        Assert.Equal(CookStatusStrings.DATA_ALREADY_SENT, Cook(rig));

        // On cellular alone, with the profile allowing Wi-Fi only.
        rig.Collect();
        DbUtil.SetCookerLastRun(0);
        AgentRig.EditDevice(it => it["network"]!["profiles"]![0]!["connected"] = false);
        try
        {
            AgentRig.Wait(() => !Util.GetConnectionStatus().isWifi);
            Assert.Equal(CookStatusStrings.CELLULAR_OR_ROAMING_CONNECTION, Cook(rig));
            rig.ApplyConfig(AgentRig.Config("2", ("uploadCellular", "true")));
            Cook(rig);
            Assert.NotNull(rig.Take(MessageType.COOK_DATA));
        }
        finally
        {
            AgentRig.EditDevice(it => it["network"]!["profiles"]![0]!["connected"] = true);
            AgentRig.Wait(() => Util.GetConnectionStatus().isWifi);
        }

        rig.controller.messenger!.Disconnect();
        AgentRig.Wait(() => !rig.controller.messenger.IsConnected());
        Assert.Equal(CookStatusStrings.NO_CONNECTION, Cook(rig));
        var messenger = rig.controller.messenger;
        rig.controller.messenger = null;
        Assert.Equal(CookStatusStrings.MESSENGER_NOT_INITIALIZED, Cook(rig));
        rig.controller.messenger = messenger;
        rig.controller.isOiRunning = false;
        Assert.Equal(CookStatusStrings.CONTROLLER_NOT_RUNNING, Cook(rig));
    }

    private static string Cook(AgentRig rig)
    {
        rig.controller.ManualCook();
        return DbUtil.GetCookStatus();
    }
}
