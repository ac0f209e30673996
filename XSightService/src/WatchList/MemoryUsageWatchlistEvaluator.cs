/*
 * Flags a watchlist notice when RAM use at a given time is above a set percentage. The constructor
 * keeps the threshold from the watchlist. Evaluate reads one RAM sample for timeEnd from the
 * database and works out the used percentage. On a breach it adds bit 0x2 and the value to the
 * shared notice message.
 */
using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using XSightService.Configuration.Models;
using XSightService.Messengers.Messages;

namespace XSightService.WatchList;

internal class MemoryUsageWatchlistEvaluator : BaseWatchlistEvaluator
{
    private const string TAG = "Ram_Usage";
    private const string NAME = "ram_usage";
    private readonly long violationThreshold;

    public MemoryUsageWatchlistEvaluator(Watchlist watchlist)
    {
        // The watchlist value is used as a used-RAM percentage, and Evaluate flags only values
        // strictly above it.
        violationThreshold = watchlist.availableMemory;
    }

    public override List<string> requiredCollectors => new() { "ram_usage_collector" };

    public override string GetName()
    {
        return NAME;
    }

    public override string GetViolationThresholdStr()
    {
        // For a threshold of 80 this gives " > 80%", which matches the strictly-greater test in
        // Evaluate.
        return $" > {violationThreshold}%";
    }

    public override void Evaluate(long timeEnd, WatchlistNoticeMsg watchlistNoticeMsg)
    {
        RamUsageRaw? ramUsageRaw;
        using (XSightDbContext db = new())
        {
            ramUsageRaw = db.RamUsageRaws.GetRawBeforeOrAt(timeEnd);
        }

        if (ramUsageRaw is null)
        {
            Log.W(TAG, "ram_usage is violated! No recorded data!");
            return;
        }

        // Percentage used, truncated by integer division: 2 free of 8 total gives 100 - 25 = 75. A
        // total of 0 throws DivideByZeroException.
        long usedRamPercent = 100 - (100 * ramUsageRaw.free / ramUsageRaw.total);

        // A value equal to the threshold is not a breach.
        if (usedRamPercent <= violationThreshold)
        {
            Log.W(TAG, $"{NAME} is not violated. Value is : {usedRamPercent}");
            return;
        }

        Log.W(TAG, $"{NAME} is violated! Value is : {usedRamPercent}");
        // memoryUsage receives the used percentage computed above.
        watchlistNoticeMsg.flags += 0x2;
        watchlistNoticeMsg.memoryUsage = (int)usedRamPercent;
    }
}
