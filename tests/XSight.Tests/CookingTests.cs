using DataStore;
using DataStore.CollectorRaws;
using DataStore.CookerRaws;
using DataStore.Enums;
using DataStore.Utils;
using DataStore.GlobalSettingsRaws;
using Dratavo.Comm.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XSightService.Configuration.Models;
using XSightService.Controllers;
using XSightService.Cookers;
using XSightService.Cookers.Application;
using XSightService.Messengers.Messages;
using XSightService.Model;
using XSightService.Utils;

namespace XSight.Tests;

/// <summary>
/// The agent's controller started against an XasServer, which authenticates the device (unless told
/// not to) and answers the first config sync with Config("1").
/// </summary>
internal sealed class AgentRig : IDisposable
{
    /// <summary>
    /// These must agree with collectorsPeriod "60" and cookersPeriod "180" (minutes) in Config: 60
    /// min = 3600000 ms, and a cook covers 3 collector periods.
    /// </summary>
    public const long COLLECTOR_PERIOD = 3600000L;
    public const long COOKER_PERIOD = 3 * COLLECTOR_PERIOD;
    public readonly XasServer server = new();
    public readonly XSightController controller;

    public AgentRig(bool authenticate = true)
    {
        // With no auth reply the device stays unauthenticated, so the wait below can only be for
        // the connection.
        if (!authenticate) server.authReply = null;
        // Queued before the agent starts, so the agent's first config sync gets this reply.
        server.configReplies.Enqueue(Config("1"));
        controller = server.StartAgent();
        // The next cook is scheduled last of all the config's work.
        Wait(() => authenticate ? Setting(GlobalSettingsKeys.NEXT_COOKER_TIME) != null : controller.messenger!.IsConnected());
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
        // A pair in prof replaces the sample value of that name, as ("availableMemory", "0") does.
        foreach (var (name, value) in prof) values[name] = value;
        // Each setting goes out as a {name, value} object, both strings.
        JArray Obj(Dictionary<string, string> it) => new(it.Select(pair => new JObject { ["name"] = pair.Key, ["value"] = pair.Value }));
        return new JObject
        {
            ["cDiff"] = new JArray(
                new JObject { ["cId"] = "prof-" + version, ["type"] = "prof", ["op"] = "add", ["obj"] = Obj(values) },
                new JObject { ["cId"] = "cookCfg-" + version, ["type"] = "cookCfg", ["op"] = "add",
                    ["obj"] = Obj(new() { ["cookersPeriod"] = "180", ["cookedMsgSendPeriod"] = "30", ["cookedMsgSendTime"] = "1800" }) })
        }.ToString();
    }

    public void ApplyConfig(string json) => controller.OnXSightConfigReceive(JsonConvert.DeserializeObject<ConfigSyncMsg>(json)!);

    /// <summary>
    /// Collects the collector period that ended last and returns the end the controller collected to.
    /// </summary>
    public long Collect()
    {
        // Moving the last run one period back makes the controller collect just the period that
        // ended last: at 10:20 with hourly periods, 9:00 to 10:00.
        DbUtil.SetCollectorLastRun(Util.GetPassedWholeTime(COLLECTOR_PERIOD) - COLLECTOR_PERIOD);
        controller.DoCollection();
        return DbUtil.GetCollectorLastRun();
    }

    public void Dispose()
    {
        controller.Stop();
        server.Dispose();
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

    public CookedUpload(byte[] frame)
    {
        // After the frame's length, type and id.
        var r = new DratavoStreamReader(new MemoryStream(frame, 9, frame.Length - 9));
        // The header in CookedDataMsg order; only flags and the time span are kept.
        r.ReadInt64();
        r.ReadDratavoString();
        r.ReadDratavoString();
        r.ReadInt16();
        flags = (int)r.ReadUInt32();
        timeStart = r.ReadInt64();
        timeEnd = r.ReadInt64();
        r.ReadDratavoString();
        // With flags 0 the upload ends after the header, as in the stub.
        if (flags == 0) return;
        Repeat(r, () =>
        {
            // Every field is read in the stub's ReadDeviceData order, including the ones skipped
            // here; one wrong width shifts every later section.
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
            // Skips connectionTypeId, appDrain, foregroundTimeSec and visitCount: 1 + 1 + 2 + 1 =
            // 5 bytes.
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
                // Skips isSystem, isBrowser and appStorageKiB.
                r.ReadBytes(6);
            });
        });
        Repeat(r, () =>
        {
            r.ReadInt64();
            locations.Add((r.ReadDouble(), r.ReadDouble()));
            // Skips networkGen, signalStrength and isRoaming.
            if (r.ReadBoolean()) r.ReadBytes(3);
            // The 9 bytes are the bssid Int64 and wifiSignalStrength: 8 + 1.
            if (r.ReadBoolean()) { r.ReadDratavoString(); r.ReadBytes(9); }
        });
    }

    private static void Repeat(DratavoStreamReader r, Action read)
    {
        // Each list starts with its Int32 count; zero or less reads nothing.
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

        var upload = rig.server.TakeUpload()!;
        var device = Device;
        // One cooker period ending at the last collection: end minus three hours, to end.
        Assert.Equal((end - AgentRig.COOKER_PERIOD, end), (upload.timeStart, upload.timeEnd));
        Assert.Equal(0x1f, upload.flags);
        var battery = device["battery"]!;
        Assert.Equal(100 * (int)battery["remainingCapacityInMilliwattHours"]! / (int)battery["fullChargeCapacityInMilliwattHours"]!, upload.device[0].level);
        // Health is in hundredths of a percent of design capacity: 40000 of 50000 mWh gives 8000.
        Assert.Equal(10000 * (int)battery["fullChargeCapacityInMilliwattHours"]! / (int)battery["designCapacityInMilliwattHours"]!, upload.device[0].health);
        // Free space is rounded to the nearest KiB: 1536 bytes gives (1536 + 512) / 1024 = 2.
        Assert.Equal((int)(((long)device["wmi"]!["root\\CIMV2"]!["Win32_LogicalDisk"]![0]!["FreeSpace"]! + 512) / 1024), upload.device[0].freeKiB);
        Assert.Equal(device["smartBatterySockets"]![0]!["btyInfo"]!.Select(it => (string)it["id"]!), upload.smart.Select(it => it.id));
        // The 204800 bytes downloaded arrive as 200 KiB.
        Assert.Contains(upload.apps, it => it.package == "microsoft.windowscalculator_8wekyb3d8bbwe" && it.downloadKiB == 200);
        // The first cook lists the apps present at enrolment, with the unknown and system entries.
        Assert.All(upload.events, it => Assert.Equal(1, it.type));
        Assert.Contains(upload.events, it => it.package == "system");
        Assert.Equal(((double)device["location"]!["latitude"]!, (double)device["location"]!["longitude"]!), upload.locations.Single());

        // The agent has handled the answer to the upload once it answers what came after it.
        rig.server.UntilSync();
        Assert.Equal(CookStatusStrings.SUCCESS, DbUtil.GetCookStatus());
        Assert.Equal(end, DbUtil.GetCookerLastRun());
        Assert.True(DbUtil.GetLastUploadTime() > 0);
        Assert.True(int.Parse(Setting(GlobalSettingsKeys.COOKER_LAST_UPLOAD_SIZE)!) > 0);
        using (var db = new XSightDbContext())
            Assert.All(db.BatteryRaws.GetAll(), it => Assert.Equal(end, it.time));

        // A later cook with no app changes keeps the apps' storage baselines.
        DbUtil.SetCookerLastRun(end - AgentRig.COLLECTOR_PERIOD);
        rig.controller.ManualCook();
        Assert.Empty(rig.server.TakeUpload()!.events);
        rig.server.UntilSync();
        using (var db = new XSightDbContext())
            Assert.NotEmpty(db.LastAppStorageRaws.GetAll());
    }

    [Fact]
    public void LateCookOnReconnectAndStatus1CheckIn()
    {
        using var rig = new AgentRig();
        var end = rig.Collect();
        rig.server.cookReply = 1;
        // Ten minutes past the time the next cook was due at the latest.
        DbUtil.SetCookerLastRun(Util.GetCurrentTimeMillis - AgentRig.COOKER_PERIOD - Util.GetMillisFromMin(40));
        XSightService.Managers.EventBus.Post(new CommStatusMsg(true, true));

        Assert.Equal(end, rig.server.TakeUpload()!.timeEnd);
        // With reply status 1 the agent follows the upload with a DeviceMuxMsg and keeps the
        // status at CAN_COOK.
        Assert.NotNull(rig.server.Take<DeviceMuxMsg>());
        Assert.Equal(CookStatusStrings.CAN_COOK, DbUtil.GetCookStatus());

        // Past the 15 minutes the agent is not late any more, only absent.
        DbUtil.SetCookerLastRun(Util.GetCurrentTimeMillis - AgentRig.COOKER_PERIOD - Util.GetMillisFromMin(60));
        XSightService.Managers.EventBus.Post(new CommStatusMsg(true, true));
        Assert.DoesNotContain(rig.server.UntilSync(), it => it is CookedDataMsg);
    }

    [Fact]
    public void ScheduledCookFallsInTheDeliveryWindow()
    {
        // The send time (30 min) of the whole time next when the rig started, or of the one after
        // if it passed; the send period ends there too.
        var nextWhole = Util.GetNextWholeTime(AgentRig.COOKER_PERIOD);
        using var rig = new AgentRig();
        var next = long.Parse(Setting(GlobalSettingsKeys.NEXT_COOKER_TIME)!);
        Assert.InRange(next, nextWhole + Util.GetMillisFromMin(30), Util.GetNextWholeTime(AgentRig.COOKER_PERIOD) + Util.GetMillisFromMin(30));
    }

    [Fact]
    public void SystemUsageHasABucketPerConnectionTypeThatTakesEverySystemDrain()
    {
        DatabaseUtils.MigrateXSightDatabase();
        DatabaseUtils.WipeAllTables();
        const long minute = 60000L, start = 1000 * minute;
        using (var db = new XSightDbContext())
        {
            // With both apps in AppExceptionRaws, their traffic is expected under "system", one
            // entry per connection type: Wi-Fi 100, mobile 50.
            db.InstalledAppRaws.Insert(new[] { "a.exe", "b.exe" }.Select(exe => new InstalledAppRaw(exe, exe, exe, 0, "1", 1, 0, exe, 0, 0, 0, 0)));
            db.AppExceptionRaws.Insert(new[] { new AppExceptionRaw("a.exe", 0), new AppExceptionRaw("b.exe", 0) });
            db.AppDataUsageRaws.Insert(new[]
            {
                new AppDataUsageRaw(start + minute, NetworkType.WIFI, "a.exe", start, start + minute, 100, 0, 0, 0, 0, 0, 0),
                new AppDataUsageRaw(start + minute, NetworkType.MOBILE, "b.exe", start, start + minute, 50, 0, 0, 0, 0, 0, 0)
            });
            db.ForegroundApplicationRaws.Insert(new[] { new ForegroundApplicationRaw(start, "a.exe"), new ForegroundApplicationRaw(start + 2 * minute, "b.exe") });
            db.BatteryRaws.Insert(new[] { new BatteryRaw(start, 90, 1, 0, 0), new BatteryRaw(start + minute, 85, 1, 0, 0), new BatteryRaw(start + 3 * minute, 82, 1, 0, 0) });
        }

        var msg = new CookedDataMsg();
        new AppDataUsageCooker().Cook(new TimePeriod(start, start + 4 * minute), false, msg);
        var system = msg.appDataList.Where(it => it.packageName == "system").ToList();
        Assert.Equal(new long[] { 100, 50 }, system.Select(it => it.download).OrderDescending());
        // The battery fell from 90 to 82 in the window, 8 levels, all taken by the system entries.
        Assert.Equal(8, system.Sum(it => it.appDrain));
    }

    [Fact]
    public void StorageChangeIsCookedAgainUntilTheUploadSucceeds()
    {
        DatabaseUtils.MigrateXSightDatabase();
        DatabaseUtils.WipeAllTables();
        const long minute = 60000L, start = 1000 * minute;
        using (var db = new XSightDbContext())
        {
            db.InstalledAppRaws.Insert(new InstalledAppRaw("c", "c.exe", "C", 0, "1", 0, 0, "C", 0, 0, 0, 0));
            db.AppStorageUseRaws.Insert(new AppStorageUseRaw(start + minute, "c", "C", 0, 10 << 20, 0, 0, 0));
        }

        var cooker = new AppEventCooker();
        int StorageEvents()
        {
            var msg = new CookedDataMsg();
            cooker.Cook(new TimePeriod(start, start + 2 * minute), false, msg);
            return msg.appEventList.Single().appEventAggregate.Count(it => it.eventType == (int)AppStatus.STORAGE);
        }

        // Until OnSuccessfulCook the storage baseline stays, so a cook done again reports the same
        // change.
        Assert.Equal(1, StorageEvents());
        Assert.Equal(1, StorageEvents());
        cooker.OnSuccessfulCook();
        Assert.Equal(0, StorageEvents());
    }

    [Fact]
    public void EachRefusalSetsItsStatus()
    {
        using (var unauthenticated = new AgentRig(false))
        {
            // Marked running, so the refusal reported is the missing authentication and not
            // CONTROLLER_NOT_RUNNING.
            unauthenticated.controller.isOiRunning = true;
            Assert.Equal(CookStatusStrings.NOT_AUTHENTICATED, Cook(unauthenticated));
        }

        using var rig = new AgentRig();
        // Nothing collected since the start, even once the first collection time has passed.
        Assert.StartsWith(CookStatusStrings.DATA_UNAVAILABLE_TO_COOK, Cook(rig));
        DbUtil.SetCollectorLastRun(Util.GetPassedWholeTime(AgentRig.COLLECTOR_PERIOD));
        Assert.StartsWith(CookStatusStrings.DATA_UNAVAILABLE_TO_COOK, Cook(rig));
        rig.Collect();
        Cook(rig);
        Assert.NotNull(rig.server.Take<CookedDataMsg>());
        rig.server.UntilSync();
        Assert.Equal(CookStatusStrings.SUCCESS, DbUtil.GetCookStatus());
        // The period just uploaded is not cooked a second time.
        Assert.Equal(CookStatusStrings.DATA_ALREADY_SENT, Cook(rig));

        // On cellular alone, with the profile allowing Wi-Fi only.
        rig.Collect();
        // Clears the last cook, so the next refusal is the connection type and not
        // DATA_ALREADY_SENT.
        DbUtil.SetCookerLastRun(0);
        EditDevice(it => it["network"]!["profiles"]![0]!["connected"] = false);
        try
        {
            // The agent sees the device file change only after a while, so the test waits for it.
            Wait(() => !Util.GetConnectionStatus().isWifi);
            Assert.Equal(CookStatusStrings.CELLULAR_OR_ROAMING_CONNECTION, Cook(rig));
            rig.ApplyConfig(AgentRig.Config("2", ("uploadCellular", "true")));
            Cook(rig);
            Assert.NotNull(rig.server.Take<CookedDataMsg>());
        }
        finally
        {
            // Restored even on failure, since the other tests expect the Wi-Fi profile connected.
            EditDevice(it => it["network"]!["profiles"]![0]!["connected"] = true);
            Wait(() => Util.GetConnectionStatus().isWifi);
        }

        rig.controller.messenger!.Disconnect();
        Wait(() => !rig.controller.messenger.IsConnected());
        Assert.Equal(CookStatusStrings.NO_CONNECTION, Cook(rig));
        // Each case is undone before the next, so every cook meets a single refusal.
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
