/*
 * Flags a storage usage violation when the share of internal storage in use exceeds the configured
 * percentage. The share comes from the latest sample taken at or before the evaluation time, and
 * nothing is flagged when no such sample exists.
 */
using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using XSightService.Configuration.Models;
using XSightService.Messengers.Messages;

namespace XSightService.WatchList;

/// <summary>
/// Evaluator for storage usage
/// </summary>
internal class StorageUsageWatchlistEvaluator : BaseWatchlistEvaluator
{
    private const string TAG = "StorageUsageWatchlistEvaluator";
    private const string NAME = "storage_usage";

    private readonly long violationThreshold;

    public StorageUsageWatchlistEvaluator(Watchlist watchlist)
    {
        violationThreshold = watchlist.availableStorage;
    }

    public override List<string> requiredCollectors => new() { "storage_usage_collector" };

    public override string GetName()
    {
        return NAME;
    }

    public override string GetViolationThresholdStr()
    {
        return $" > {violationThreshold}%";
    }

    public override void Evaluate(long timeEnd, WatchlistNoticeMsg watchlistNoticeMsg)
    {
        StorageUsageRaw? storageUsageRaw;
        using (XSightDbContext db = new())
        {
            storageUsageRaw = db.StorageUsageRaws.GetRawBeforeOrAt(timeEnd);
        }

        if (storageUsageRaw is null)
        {
            return;
        }

        // Integer division truncates the free share, which rounds the used share up. For example,
        // 30 free of 120 gives 100 - 25 = 75, and 31 free of 120 also gives 75, because 3100 / 120
        // = 25.
        long usedStoragePercent = 100 - (100 * storageUsageRaw.internalFree / storageUsageRaw.internalTotal);

        if (usedStoragePercent <= violationThreshold)
        {
            Log.W(TAG, $"{NAME} is not violated. Value is: {usedStoragePercent}");
            return;
        }

        Log.W(TAG, "storage_usage is violated! Value is : " + usedStoragePercent);
        watchlistNoticeMsg.flags += 0x4;
        // Adds 0x4 to flags and stores the used percentage as an int.
        watchlistNoticeMsg.storageUsage = (int)usedStoragePercent;
    }
}
