/*
 * Manages the watchlist evaluators held by the base controller. InitWatchlistEvaluators rebuilds
 * them from thresholds and gathers the collectors they need. CheckWatchlist runs every evaluator
 * into one notice and sends it only when its flags differ from the last value sent. Both methods
 * lock the shared evaluator list.
 */
using DataStore.Utils;
using Newtonsoft.Json;
using XSightService.Configuration.Models;
using XSightService.Messengers.Messages;
using XSightService.Utils;
using XSightService.WatchList;

namespace XSightService.Controllers;

public class WatchlistController
{
    private const string TAG = "WatchlistController";
    private readonly BaseController baseController;

    public WatchlistController(BaseController baseController)
    {
        this.baseController = baseController;
    }

    public void InitWatchlistEvaluators(Configuration.Models.Watchlist watchlist, ISet<string> collectorsToStart)
    {
        lock (baseController.runningWatchlistEvaluators)
        {
            // Clearing the list and resetting the stored last notice to 0 starts a fresh run, so
            // any non-zero flags from the new evaluators count as a change.
            baseController.runningWatchlistEvaluators.Clear();

            //start new run
            DbUtil.SetLastWatchlistNotice(0);

            // A threshold of 0 disables that check; for example, availableMemory 0 adds no
            // MemoryUsage evaluator and none of its collectors.
            if (watchlist.availableMemory != 0)
            {
                AddWatchlist(WatchlistEvaluatorType.MemoryUsage, watchlist, collectorsToStart);
            }
            if (watchlist.availableStorage != 0)
            {
                AddWatchlist(WatchlistEvaluatorType.StorageUsage, watchlist, collectorsToStart);
            }
            if (watchlist.batteryDepletionPerHour != 0)
            {
                AddWatchlist(WatchlistEvaluatorType.BatteryDischargeRate, watchlist, collectorsToStart);
            }
            if (watchlist.deviceDrop != 0)
            {
                AddWatchlist(WatchlistEvaluatorType.DeviceDrop, watchlist, collectorsToStart);
            }

        }
    }

    private void AddWatchlist(WatchlistEvaluatorType watchlistType, Configuration.Models.Watchlist watchlist, ISet<string> collectorsToStart)
    {
        var instance = BaseWatchlistEvaluator.GetWatchlist(watchlistType, watchlist);
        baseController.runningWatchlistEvaluators.Add(instance);
        // collectorsToStart is a set, so a collector required by several evaluators is added only
        // once.
        instance.requiredCollectors.ForEach(x => collectorsToStart.Add(x));
        Log.D(TAG, "Added watchlist " + instance.GetName());
    }

    public void CheckWatchlist(long endTime)
    {
        // The very first call only records that a check happened, so evaluation starts from the
        // second call.
        var isFirstCheck = DbUtil.IsFirstWatchlistCheck();
        if (!isFirstCheck)
        {
            var watchlistBreachedMsg = new WatchlistNoticeMsg();
            watchlistBreachedMsg.deviceId = McUtils.GetDeviceId();
            lock (baseController.runningWatchlistEvaluators)
            {
                foreach (var watchlistEvaluator in baseController.runningWatchlistEvaluators)
                {
                    Log.D(TAG, $"Checking watchlist {watchlistEvaluator.GetName()}");
                    watchlistEvaluator.Evaluate(endTime, watchlistBreachedMsg);
                }
            }

            //Notify mc server
            var lastSentWatchlist = DbUtil.GetLastWatchlistNotice();
            var isConnected = (baseController.messenger != null) && baseController.messenger.IsConnected() && baseController.messenger.IsAuthenticated();
            // The stored flags change only after a send, so a change seen while disconnected still
            // differs at later checks and is sent then. For example, last sent 0 and flags now
            // non-zero means the notice is sent and stored; the same flags next time are not
            // resent.
            if (watchlistBreachedMsg.flags != lastSentWatchlist && isConnected)
            {
                Log.D(TAG, $"Sending watchlist: {JsonConvert.SerializeObject(watchlistBreachedMsg)}");
                baseController.messenger!.SendMessageBlocking(watchlistBreachedMsg);
                DbUtil.SetLastWatchlistNotice(watchlistBreachedMsg.flags);
            }
        }
        DbUtil.SetFirstWatchlistCheck();
    }
}
