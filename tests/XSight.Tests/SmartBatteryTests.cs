using DataStore;
using DataStore.CollectorRaws;
using DataStore.GlobalSettingsRaws;
using DataStore.Utils;
using Newtonsoft.Json.Linq;
using XSightService.Cookers;
using XSightService.Managers;
using XSightService.Messengers.Messages;
using XSightService.Utils;

namespace XSight.Tests;

[Collection("Database")]
public class SmartBatteryTests
{
    [Fact]
    public void DiscoveredSocketIsReportedAndTheServersConfigStoredAndApplied()
    {
        using var rig = new AgentRig();
        var socket = Device["smartBatterySockets"]![0]!;
        var info = rig.server.Take<SmartInfoMsg>()!;
        // The socket is reported at offset 0 with its progId as the package name.
        Assert.Equal((DEVICE_ID, 0, (string)socket["progId"]!), (info.deviceId, info.offset, info.packageName));
        var batteries = socket["btyInfo"]!.Select(it => (string)it["id"]!).ToList();
        Assert.Equal(batteries, JArray.Parse(info.inputJson).Select(it => (string)it["id"]!));
        Assert.Equal(batteries[0], Setting(GlobalSettingsKeys.BATTERY_ID));
        // No battery counts as authenticated until the server's config arrives.
        Assert.All(rig.controller.GetXtSocketMsg().batteryDetails, it => Assert.False(it.isAuthenticated));

        const string config = "{\"pollInterval\":30}";
        rig.server.link!.Send(new SmartInfoMsg { id = 1, deviceId = DEVICE_ID, packageName = (string)socket["progId"]!, outputJson = config });
        // The config is stored asynchronously, so the test polls for it.
        Wait(() => DbUtil.GetSocketConfig() == config);
        var details = rig.controller.GetXtSocketMsg().batteryDetails;
        Assert.Equal(socket["btyInfo"]!.Select(it => ((string)it["id"]!, (int)it["curChrg"]!, true)),
            details.Select(it => (it.id, it.currCharge, it.isAuthenticated)));
        var status = rig.controller.GetAgentStatusMsg();
        Assert.Equal((string)socket["info"]!["sockInfo"]!, status.socketVersion);
        Assert.All(status.socketList.Single().smartBatteryList, it => Assert.Equal(config, it.config));

        // A config for a socket not connected is kept for when it connects.
        EventBus.Post(new SmartInfoMsg { id = 2, deviceId = DEVICE_ID, packageName = "absent", outputJson = "{}" });
        Assert.Equal("{}", DbUtil.GetSocketConfig());
    }

    [Fact]
    public void ChargeAndDischargePerBatteryFromTheReadingBeforeTheWindow()
    {
        DatabaseUtils.MigrateXSightDatabase();
        // Wiped so that only the rows below are cooked.
        DatabaseUtils.WipeAllTables();
        const long minute = 60000L, start = 1000 * minute;
        // The row before the window sets the baseline for the first change.
        using (var db = new XSightDbContext())
            db.SmartBatteryRaws.Insert(new[]
            {
                new SmartBatteryRaw(start - minute, "p", 0, "A", 3000, 4000, 10),
                new SmartBatteryRaw(start + minute, "p", 0, "A", 2500, 4000, 11),
                new SmartBatteryRaw(start + 2 * minute, "p", 0, "A", 2700, 4000, 11),
                // A reading with no capacity is left out.
                new SmartBatteryRaw(start + 2 * minute + 1, "p", 0, "A", 0, 0, 11),
                new SmartBatteryRaw(start + minute, "p", 1, "B", 1000, 2000, 5),
                // B taken out of its slot.
                new SmartBatteryRaw(start + 2 * minute, "p", 1, "", 0, 0, 0)
            });

        var msg = new CookedDataMsg();
        new SmartBatteryCooker().Cook(new TimePeriod(start, start + 3 * minute), false, msg);
        var cooked = msg.smartDataList.ToDictionary(it => it.mfgBatteryId);
        // A falls from 3000 to 2500 between start-1 and start+1 minute, a 500 drop over 2 minutes.
        // It then gains 200. 2700 of 4000 gives 67, and the zero-capacity row is ignored.
        Assert.Equal((500, 2 * minute, 200, 67, 11, 4000),
            (cooked["A"].dischargeLevel, cooked["A"].dischargeTime, cooked["A"].chargeGain, cooked["A"].chargeLevel, cooked["A"].cycleCount, cooked["A"].currentCapacity));
        // B never falls. Its removal row counts neither as discharge nor as its latest charge,
        // which stays at 1000 of 2000, or 50.
        Assert.Equal((0, 0, 50, 5), (cooked["B"].dischargeLevel, cooked["B"].chargeGain, cooked["B"].chargeLevel, cooked["B"].cycleCount));
    }
}
