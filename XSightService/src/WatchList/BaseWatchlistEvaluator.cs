/*
 * Defines the shape of a watchlist check and picks the concrete check for a given type. Evaluators
 * name the collectors they need, read stored data up to an end time and, on a violation, add their
 * flag and value to the shared notice message.
 */
using XSightService.Configuration.Models;
using XSightService.Exceptions;
using XSightService.Messengers.Messages;

namespace XSightService.WatchList;

public abstract class BaseWatchlistEvaluator
{
    public abstract List<string> requiredCollectors { get; }

    public abstract void Evaluate(long timeEnd, WatchlistNoticeMsg watchlistNoticeMsg);

    public abstract string GetName();

    public abstract string GetViolationThresholdStr();

    /// <summary>
    /// Any type not listed throws WatchlistEvaluatorNotFoundException. Each constructor reads its
    /// own thresholds from the watchlist passed in.
    /// </summary>
    public static BaseWatchlistEvaluator GetWatchlist(WatchlistEvaluatorType watchlistType, Watchlist watchlist)
    {
        return watchlistType switch
        {
            WatchlistEvaluatorType.BatteryDischargeRate => new BatteryDischargeRateWatchlistEvaluator(watchlist),
            WatchlistEvaluatorType.DeviceDrop => new DeviceDropWatchlistEvaluator(watchlist),
            WatchlistEvaluatorType.MemoryUsage => new MemoryUsageWatchlistEvaluator(watchlist),
            WatchlistEvaluatorType.StorageUsage => new StorageUsageWatchlistEvaluator(watchlist),
            _ => throw new WatchlistEvaluatorNotFoundException(watchlistType)
        };
    }
}
