using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using IPC.NamedPipes;
using Newtonsoft.Json;
using XSightService.Collectors;
using XSightService.Cookers.Battery;
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSight.Tests;

[Collection("Database")]
public class CollectionTests
{
    [Fact]
    public async Task EachCollectorWritesItsTableFromTheDeviceAndDroppedOnesAreCleared()
    {
        using var rig = new AgentRig();
        using var notifyApp = new PipeClient("xsight-notify-icon-app-pipe");
        await notifyApp.StartOrConnect().WaitAsync(TIMEOUT);
        // This test process is reported foreground one second before the end of the period Collect
        // gathers, so its path is the first foreground row and "inactive" follows.
        notifyApp.Send(JsonConvert.SerializeObject(new ProcessIdRaw { processId = Environment.ProcessId, time = Util.GetPassedWholeTime(AgentRig.COLLECTOR_PERIOD) - 1000 }));
        long end = 0;
        // The pipe message may arrive after a collection, so collecting is retried until a
        // foreground row exists.
        Wait(() =>
        {
            end = rig.Collect();
            using var db = new XSightDbContext();
            return db.ForegroundApplicationRaws.GetAll().Any();
        });
        rig.controller.OnSleep();

        var device = Device;
        var battery = device["battery"]!;
        var wmi = device["wmi"]!["root\\CIMV2"]!;
        var sockets = device["smartBatterySockets"]![0]!;
        using (var db = new XSightDbContext())
        {
            var batteryRaw = db.BatteryRaws.GetRawBeforeOrAt(end);
            // Level is the remaining share of full charge: 45000 of 50000 mWh gives 90; health is
            // the full charge capacity itself.
            Assert.Equal((end, 100 * (int)battery["remainingCapacityInMilliwattHours"]! / (int)battery["fullChargeCapacityInMilliwattHours"]!,
                (int)battery["fullChargeCapacityInMilliwattHours"]!, 1), (batteryRaw.time, batteryRaw.level, batteryRaw.health, batteryRaw.plugged));
            var storage = db.StorageUsageRaws.GetRawBeforeOrAt(end);
            Assert.Equal(((long)wmi["Win32_LogicalDisk"]![0]!["FreeSpace"]!, (long)wmi["Win32_LogicalDisk"]![1]!["FreeSpace"]!),
                (storage.internalFree, storage.externalFree));
            var ram = db.RamUsageRaws.GetRawBeforeOrAt(end);
            // WMI gives these sizes in KiB, the table holds bytes.
            Assert.Equal(((long)wmi["Win32_OperatingSystem"]![0]!["TotalVisibleMemorySize"]! * 1024,
                (long)wmi["Win32_OperatingSystem"]![0]!["FreePhysicalMemory"]! * 1024), (ram.total, ram.free));
            var signal = db.SignalStrengthRaws.GetRawBeforeOrAt(end);
            Assert.Equal(("HomeWiFi", 4, 3, "a4:2b:b0:11:22:33"), (signal.ssid, signal.wifiSignalBar, signal.cellularSignalBar, signal.bssid));
            var location = db.LocationRaws.GetRawBeforeOrAt(end);
            Assert.Equal(((double)device["location"]!["latitude"]!, (double)device["location"]!["longitude"]!), (location.lat, location.lon));
            Assert.Contains(db.InstalledAppRaws.GetAll(), it => it.appName == "Example Office Suite" && it.version == "16.0.17126.20132");
            Assert.Contains(db.InstalledAppRaws.GetAll(), it => it.appName == "Calculator" && it.isStoreApp == 1);
            Assert.Contains(db.AppDataUsageRaws.GetAll(), it => it.appId == "microsoft.windowscalculator_8wekyb3d8bbwe" && it.download == 204800);
            // A smart battery's slot is its index in btyInfo.
            Assert.Equal(sockets["btyInfo"]!.Select((it, slot) => (slot, (string)it["id"]!, (int)it["curChrg"]!)),
                db.SmartBatteryRaws.GetByTime(end - 1, end).OrderBy(it => it.slot).Select(it => (it.slot, it.batteryId, it.currentCharge)));
            Assert.Equal(new[] { Environment.ProcessPath!.ToLower(), "inactive" },
                db.ForegroundApplicationRaws.GetAll().OrderBy(it => it.time).Select(it => it.appId));
        }

        // A profile without the memory threshold no longer needs the RAM collector.
        rig.ApplyConfig(AgentRig.Config("2", ("availableMemory", "0")));
        Assert.DoesNotContain(rig.controller.runningCollectors, it => it.GetName() == "ram_usage_collector");
        // Dropping a collector also empties its table.
        using (var db = new XSightDbContext())
            Assert.Empty(db.RamUsageRaws.GetAll());
    }

    [Fact]
    public void BatteryChargePatternCycleTypeAndHealth()
    {
        DatabaseUtils.MigrateXSightDatabase();
        DatabaseUtils.WipeAllTables();
        const long minute = 60000L, start = 1000 * minute;
        var design = (int)Device["battery"]!["designCapacityInMilliwattHours"]!;
        (int at, int level, int plugged)[] readings =
        {
            (0, 60, 3), (10, 100, 3), (50, 100, 1), // overcharged 40 min: bad
            (60, 90, 1), (70, 80, 3), (80, 85, 1),  // plugged without reaching 100: spot
            (90, 100, 3), (100, 100, 1)             // overcharged 10 min: optimal
        };
        using (var db = new XSightDbContext())
            db.BatteryRaws.Insert(readings.Select(it => new BatteryRaw(start + it.at * minute, it.level, design * 4 / 5, 0, it.plugged)));

        var helper = new BatteryCookerHelper(new TimePeriod(start, start + 240 * minute));
        helper.DoCooking();
        // One charge each of bad, spot and optimal, their counts held four bits apart: 1 + 16 +
        // 256 = 273.
        Assert.Equal(1 + (1 << 4) + (1 << 8), helper.GetAggregateOf<int>("battery_charge_pattern"));
        var cycle = helper.GetAggregateOf<ChargeCycle>("battery_charge_cycle");
        // From 100 at minute 50 to 80 at minute 70: 20 levels in 20 minutes, 1200 s.
        Assert.Equal((20, 20 * 60), (cycle.totalDischarge, cycle.totalDischargeTimeSec));
        // Plugged 10 + 10 + 10 minutes; the 40-minute gap is too long to count.
        Assert.Equal(8, helper.GetAggregateOf<int>("battery_charge_type"));
        Assert.Equal(94, helper.GetAggregateOf<int>("battery_level"));
        // Every reading has 4/5 of design capacity, so health is 10000 * 4 / 5 = 8000.
        Assert.Equal(8000, helper.GetAggregateOf<int>("battery_health"));
        Assert.Equal("0", Setting("BatteryLastOverChargeTime"));

        // A drop that began before the window counts only the window's time.
        using (var db = new XSightDbContext())
            db.BatteryRaws.Insert(new BatteryRaw(start + 105 * minute, 95, design, 0, 1));
        helper = new BatteryCookerHelper(new TimePeriod(start + 102 * minute, start + 105 * minute));
        helper.DoCooking();
        cycle = helper.GetAggregateOf<ChargeCycle>("battery_charge_cycle");
        // Level 100 at minute 100 to 95 at minute 105: all 5 levels count, but only 3 minutes fall
        // in the window.
        Assert.Equal((5, 3 * 60), (cycle.totalDischarge, cycle.totalDischargeTimeSec));
    }

    [Fact]
    public void InstalledAppChangesAreRecordedAgainstThePreviousList()
    {
        DatabaseUtils.MigrateXSightDatabase();
        DatabaseUtils.WipeAllTables();
        var collector = new InstalledAppCollector();
        collector.Collect(new TimePeriod(0, 100));
        using (var db = new XSightDbContext())
        {
            Assert.Empty(db.AppsStatusChangeRaws.GetAll());
            var apps = db.InstalledAppRaws.ToList();
            apps.Single(it => it.appName == "Example Office Suite").version = "15.0";
            apps.Single(it => it.appName == "Example Chat").appStorageUse = 1;
            db.InstalledAppRaws.Remove(apps.Single(it => it.appName == "Calculator"));
            // An entry the device does not have, so the next collection reports it removed.
            db.InstalledAppRaws.Add(new InstalledAppRaw("gone", "c:\\gone.exe", "Gone", 0, "1.0", 0, 0, "Gone", 0, 0, 0, 0));
        }

        collector.Collect(new TimePeriod(100, 200));
        using (var db = new XSightDbContext())
        {
            var changes = db.AppsStatusChangeRaws.GetAll().ToDictionary(it => it.appName, it => (it.oldVersion, it.newVersion));
            // The storage change of Example Chat is no status change; it shows as a storage row at
            // the period end, 200.
            Assert.Equal(3, changes.Count);
            Assert.Equal(("15.0", "16.0.17126.20132"), changes["Example Office Suite"]);
            // Removed from the stored list, Calculator comes back as new, with old version "0".
            Assert.Equal(("0", "11.2307.4.0"), changes["Calculator"]);
            Assert.Equal(("1.0", "0"), changes["Gone"]);
            Assert.Contains(db.AppStorageUseRaws.GetAll(), it => it.appName == "Example Chat" && it.time == 200);
        }
    }
}
