/*
 * Manages the start, stop and timed runs of the collectors in BaseController.runningCollectors, a
 * set that also serves as the lock guarding them. ReInitCollectors compares wanted names with
 * running ones, then clears and stops the extras and creates the missing ones.
 * ScheduleNextCollection arms a one-shot timer at the next whole period boundary, and the timer
 * re-arms itself when it finishes, so collection repeats. Each DoCollect gathers data from every
 * running collector for the window from the stored last run to the last passed boundary. It then
 * saves the end time and posts CollectionMsg and AgentStatusMsg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataStore.Utils;
using IPC;
using XSightService.Collectors;
using XSightService.Managers;
using XSightService.Model;
using XSightService.Scheduler;
using XSightService.Utils;

namespace XSightService.Controllers;

public class CollectorController
{
    private const string TAG = nameof(CollectorController);
    private readonly BaseController baseController;
    public CollectorController(BaseController baseController)
    {
        this.baseController = baseController;
    }
    public void ReInitCollectors(ISet<string> collectorsToStart)
    {
        Log.D(TAG, "ReInitCollectors");
        // C# locks are re-entrant, so the nested lock taken in StopCollectors on the same thread
        // does not deadlock.
        lock (baseController.runningCollectors)
        {
            HashSet<string> runningCollectors = baseController.runningCollectors.Select(x => x.GetName()).ToHashSet();
            // For example, wanted {A,B} and running {B,C} give toStart {A} and toStop {C}. Both
            // are computed against the name snapshot, so removing collectors does not change them.
            IEnumerable<string> toStart = collectorsToStart.Except(runningCollectors);
            IEnumerable<string> toStop = runningCollectors.Except(collectorsToStart);
            StopCollectors(toStop);
            StartCollectors(toStart);
        }
    }

    private void StopCollectors(IEnumerable<string> toStop)
    {
        // The window from 0 to now makes each stopped collector clear all of its data up to the
        // present.
        TimePeriod toStopPeriod = new TimePeriod(0, Util.GetCurrentTimeMillis);
        // To lock control collect -> stop and ReInit -> stop only when stop control.
        lock (baseController.runningCollectors)
        {
            foreach (var collector in baseController.runningCollectors
                         .Where(collector => toStop.Contains(collector.GetName())))
            {
                collector.Clear(toStopPeriod); // Clear at top if debug can't see log in collector
                collector.Stop();
            }
            baseController.runningCollectors.RemoveWhere(collector => toStop.Contains(collector.GetName()));
        }
    }

    private void StartCollectors(IEnumerable<string> collectorsToStart)
    {
        foreach (var collectorName in collectorsToStart)
        {
            var collector = BaseCollector.GetCollector(collectorName);
            // Names for which no collector is created are skipped without being logged.
            if (collector == null) continue;
            Log.D(TAG, "Enabling collector " + collectorName);
            baseController.runningCollectors.Add(collector);
            collector.Start();
            // Only a SmartBatteryCollector gets the socket, after it has started; the messenger
            // passed to it may be null.
            if (collector is SmartBatteryCollector updatableCollector)
            {
                updatableCollector.InitSocket(baseController.messenger);
            }
        }
    }

    public void ScheduleNextCollection()
    {
        if (!baseController.isOiRunning) return;
        Log.D(TAG, "schedule next collection");
        //update if 0
        if (DbUtil.GetCollectorLastRun() == 0L)
        {
            // Seeding the last run with the next boundary makes the first window start at that
            // boundary rather than at 0.
            DbUtil.SetCollectorLastRun(Util.GetNextWholeTime(baseController.collectorPeriod));
        }

        // Only one run is armed at a time; the next one is armed by GetTask's onFinish handler.
        TimeScheduler.instance.ScheduleSingleTimer(GetTask(),
            Util.GetDelayToNextWholeTime(baseController.collectorPeriod));
        Log.D(TAG,"next collection will be at: " + DateTimeOffset.FromUnixTimeMilliseconds(Util.GetNextWholeTime(baseController.collectorPeriod)).LocalDateTime.ToString());
    }

    private TimerTask GetTask()
    {
        var task = new TimerTask(DoCollect);
        task.onFinish += ScheduleNextCollection;
        return task;
    }

    private void DoCollect()
    {
        if (!baseController.isOiRunning) return;
        // To lock DoCollect -> StopCollectors and ReInitCollector -> StopCollector
        lock (baseController.runningCollectors)
        {
            Log.D(TAG, "DoCollect");
            var collectorLastRun = DbUtil.GetCollectorLastRun();
            var collectPeriod = new TimePeriod(collectorLastRun,
                Util.GetPassedWholeTime(baseController.collectorPeriod));
            // An empty or reversed window returns without saving the last run or posting anything,
            // so the next run retries from the same start.
            if (collectPeriod.endTime <= collectPeriod.startTime) return;
            foreach (var collector in baseController.runningCollectors)
            {
                Log.D(TAG, "collecting data from " + collector.GetName());
                collector.Collect(collectPeriod);
            }
            // Runs only after every collector has collected, still inside the lock.
            OnSuccessfulCollection(collectPeriod.endTime);
        }
    }

    private static void OnSuccessfulCollection(long endTime)
    {
        DbUtil.SetCollectorLastRun(endTime);
        var cookingStatus = DbUtil.GetCookStatus();
        if (cookingStatus.Contains(CookStatusStrings.DATA_UNAVAILABLE_TO_COOK))
        {
            // The status is expected to be the unavailable marker followed by ": " and a formatted
            // time. Once that time is at or before endTime, the status becomes CAN_COOK.
            var timeStr = cookingStatus.Substring((CookStatusStrings.DATA_UNAVAILABLE_TO_COOK + ": ").Length);
            var cookAvailableTime = Util.GetMillisFromFormattedDate(timeStr);
            if (cookAvailableTime <= endTime)
            {
                DbUtil.SetCookStatus(CookStatusStrings.CAN_COOK);
            }
        }
        // Posting CollectionMsg reaches BaseController.OnCollectionReceive through the bus, which
        // starts cooking and the watchlist check.
        EventBus.Post(new CollectionMsg(endTime));
        EventBus.Post(new AgentStatusMsg());
    }

    public void Stop()
    {
        lock (baseController.runningCollectors)
        {
            foreach (var collector in baseController.runningCollectors)
            {
                collector.Stop();
            }
            // A later start finds none running and starts them again.
            baseController.runningCollectors.Clear();
        }
        Log.D(TAG, "Collector stopped");
    }

    public void Clear()
    {
        // Data from 0 up to 14 days before the last tried cook end is cleared; the most recent 14
        // days are kept.
        var clearPeriod = new TimePeriod(0, baseController.lastTriedCookEndTime - 14.GetMillisFromDays());
        lock (baseController.runningCollectors)
        {
            foreach (var collector in baseController.runningCollectors)
            {
                collector.Clear(clearPeriod);
            }
        }
    }

    public void TriggeredCollection()
    {
        // Runs immediately, outside the timer cycle, and does not change when the next scheduled
        // run happens.
        if (!baseController.isOiRunning) return;
        Log.D(TAG, "Triggered collection");
        DoCollect();
    }
}
