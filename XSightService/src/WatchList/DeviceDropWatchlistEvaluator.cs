/*
 * Flags a device drop violation when more drops than the configured limit were recorded within a
 * window of days ending at the evaluation time.
 */
using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using XSightService.Configuration.Models;
using XSightService.Messengers.Messages;
using XSightService.Utils;

namespace XSightService.WatchList;

/// <summary>
/// Evaluator for device drop
/// </summary>
internal class DeviceDropWatchlistEvaluator : BaseWatchlistEvaluator
{
    private const string TAG = "Device_Drop";
    private const string NAME = "device_drop";

    private readonly int violationThreshold;
    private readonly int window = 7; // recent 7 days

    public DeviceDropWatchlistEvaluator(Watchlist watchlist)
    {
        // A missing or zero window keeps the seven-day default. Any other value, including a
        // negative one, replaces it.
        if (watchlist.deviceDropWindow.GetValueOrDefault() != 0)
        {
            window = watchlist.deviceDropWindow!.Value;
        }

        violationThreshold = watchlist.deviceDrop;
    }

    public override List<string> requiredCollectors => new() { "device_drop_collector" };

    public override string GetName()
    {
        return NAME;
    }

    public override string GetViolationThresholdStr()
    {
        return $"> {violationThreshold} time(s) in {window} day(s)";
    }

    public override void Evaluate(long timeEnd, WatchlistNoticeMsg watchlistNoticeMsg)
    {
        int count;
        using (XSightDbContext db = new())
        {
            // For example, with a window of 7 and a threshold of 2, three drop records in the last
            // seven days trigger a violation, while two do not.
            count = db.DeviceDropRaws.GetByTime(timeEnd - Util.GetMillisFromDays(window), timeEnd).Count();
        }

        if (count <= violationThreshold) return;

        Log.W(TAG, $"{NAME} has been violated! Value is : {count}");
        // Adds 0x8 to flags and reports the number of drops counted.
        watchlistNoticeMsg.flags += 0x8;
        watchlistNoticeMsg.deviceDrop = count;
    }
}
