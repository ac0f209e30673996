using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using XSightService.Configuration.Models;
using XSightService.Managers;
using XSightService.Messengers.Messages;
using XSightService.Model;
using XSightService.Utils;
using XSightService.WatchList;

namespace XSight.Tests;

[Collection("Database")]
public class WatchlistTests
{
    [Fact]
    public void NoticeGoesOnlyWhenTheFlagsChangeAfterTheFirstCheck()
    {
        using var rig = new AgentRig();
        var end = Util.GetPassedWholeTime(AgentRig.COLLECTOR_PERIOD);
        using (var db = new XSightDbContext())
            db.RamUsageRaws.Insert(new RamUsageRaw(end, 100, 10));
        EventBus.Post(new CollectionMsg(end));
        Assert.False(DbUtil.IsFirstWatchlistCheck());
        // The first check returns no notice even though the same data gives flags 0x2 on the next
        // check.
        Assert.DoesNotContain(rig.server.UntilSync(), it => it is WatchlistNoticeMsg);

        EventBus.Post(new CollectionMsg(end));
        var notice = rig.server.Take<WatchlistNoticeMsg>()!;
        Assert.Equal((DEVICE_ID, 0x2, 0, 90), (notice.deviceId, notice.flags, notice.batteryDischargeRate, notice.memoryUsage));
        EventBus.Post(new CollectionMsg(end));
        // Unchanged flags send no further notice.
        Assert.DoesNotContain(rig.server.UntilSync(), it => it is WatchlistNoticeMsg);

        using (var db = new XSightDbContext())
            db.BatteryRaws.Insert(new[] { new BatteryRaw(end - 60000, 80, 1, 0, 1), new BatteryRaw(end, 60, 1, 0, 1) });
        EventBus.Post(new CollectionMsg(end));
        notice = rig.server.Take<WatchlistNoticeMsg>()!;
        Assert.Equal((0x3, 20), (notice.flags, notice.batteryDischargeRate));
        // The stored last notice is the flags value, 0x3.
        Assert.Equal(3, DbUtil.GetLastWatchlistNotice());
    }

    [Fact]
    public void EachEvaluatorFlagsOnlyPastItsThreshold()
    {
        DatabaseUtils.MigrateXSightDatabase();
        DatabaseUtils.WipeAllTables();
        var watchlist = new Watchlist(new[]
        {
            ("availableMemory", "80"), ("availableStorage", "85"), ("batteryDepletionPerHour", "10"),
            ("deviceDrop", "2"), ("deviceDropWindow", "3")
        }.Select(it => new ConfigValues { name = it.Item1, value = it.Item2 }).ToList());
        // Times are in milliseconds.
        const long hour = 3600000L, day = 24 * hour, end = 100 * day;
        WatchlistNoticeMsg Evaluate(long at)
        {
            var msg = new WatchlistNoticeMsg();
            foreach (var type in Enum.GetValues<WatchlistEvaluatorType>())
                BaseWatchlistEvaluator.GetWatchlist(type, watchlist).Evaluate(at, msg);
            return msg;
        }

        // Every figure at its threshold; the readings outside each window would breach it.
        using (var db = new XSightDbContext())
        {
            // 20 of 100 free is 80% usage, equal to the threshold.
            db.RamUsageRaws.Insert(new RamUsageRaw(end, 100, 20));
            db.StorageUsageRaws.Insert(new StorageUsageRaw(end, 100, 15, 0, 0));
            // 80 to 70 inside the last hour is 10, equal to the threshold.
            db.BatteryRaws.Insert(new[] { new BatteryRaw(end - 2 * hour, 95, 1, 0, 1), new BatteryRaw(end - hour + 1, 80, 1, 0, 1), new BatteryRaw(end, 70, 1, 0, 1) });
            // The three-day window holds two drops; the one four days back falls outside.
            db.DeviceDropRaws.Insert(new[] { new DeviceDropRaw(end - 4 * day), new DeviceDropRaw(end - 2 * day), new DeviceDropRaw(end - 1) });
        }
        Assert.Equal(0, Evaluate(end).flags);

        using (var db = new XSightDbContext())
        {
            db.RamUsageRaws.Insert(new RamUsageRaw(end + hour, 100, 19));
            db.StorageUsageRaws.Insert(new StorageUsageRaw(end + hour, 100, 14, 0, 0));
            db.BatteryRaws.Insert(new[] { new BatteryRaw(end + 1, 80, 1, 0, 1), new BatteryRaw(end + hour, 69, 1, 0, 1) });
            db.DeviceDropRaws.Insert(new DeviceDropRaw(end + 10));
        }
        var breached = Evaluate(end + hour);
        // 81%, 86%, 80 to 69 = 11, and three drops in the window each set one flag.
        Assert.Equal((0xf, 11, 81, 86, 3), (breached.flags, breached.batteryDischargeRate, breached.memoryUsage, breached.storageUsage, breached.deviceDrop));
    }
}
