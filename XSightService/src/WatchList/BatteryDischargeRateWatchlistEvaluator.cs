/*
 * Flags a battery discharge violation when the battery level fell by more than the configured
 * number of points over the hour before the evaluation time.
 */
using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using XSightService.Configuration.Models;
using XSightService.Messengers.Messages;

namespace XSightService.WatchList;

internal class BatteryDischargeRateWatchlistEvaluator : BaseWatchlistEvaluator
{
    private const string TAG = "Battery_Discharge_Rate";
    private const string NAME = "battery_discharge_rate";
    private const long TIME_OFFSET = 3600000L; // 1h. Not put this to configuration but hardcode here.
    private readonly long violationThreshold;

    public BatteryDischargeRateWatchlistEvaluator(Watchlist watchlist)
    {
        violationThreshold = watchlist.batteryDepletionPerHour;
    }

    public override List<string> requiredCollectors => new() { "battery_collector" };

    public override string GetName()
    {
        return NAME;
    }

    public override string GetViolationThresholdStr()
    {
        return $" > {violationThreshold}% / hour";
    }

    public override void Evaluate(long timeEnd, WatchlistNoticeMsg watchlistNoticeMsg)
    {
        IList<BatteryRaw> batteryRaws;
        using (XSightDbContext db = new())
        {
            // Takes the readings in the one-hour window ending at timeEnd. The drop below is first
            // minus last, which relies on readings coming back oldest first.
            batteryRaws = db.BatteryRaws.GetByTime(timeEnd - TIME_OFFSET, timeEnd).ToList();
        }

        if (batteryRaws.Count == 0)
        {
            Log.W(TAG, "battery_discharge_rate is violated! No recorded data!");
            return;
        }

        // For example, levels of 80 and then 65 give a drop of 15, which violates a threshold of
        // 10. A rising level gives a negative drop, and a single reading gives 0; neither can
        // exceed a non-negative threshold.
        int batteryDrop = batteryRaws[0].level - batteryRaws[^1].level; // ASC

        if (batteryDrop <= violationThreshold)
        {
            Log.W(TAG, "battery_discharge_rate is not violated. Value is : " + batteryDrop);
            return;
        }

        Log.W(TAG, "battery_discharge_rate is violated! Value is : " + batteryDrop);
        // This check contributes 1 to flags; the other evaluators shown add 0x4 and 0x8.
        watchlistNoticeMsg.flags += 1;
        watchlistNoticeMsg.batteryDischargeRate = batteryDrop;
    }
}
