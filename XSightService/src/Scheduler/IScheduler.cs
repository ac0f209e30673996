/*
 * Runs TimerTask instances once after a delay or repeatedly at an interval, and removes one task
 * or all of them.
 */
#pragma warning disable CS1591

using XSightService.Model;

namespace XSightService.Scheduler;

public interface IScheduler {
    void ScheduleSingleTimer(TimerTask task, long delay);
    void ScheduleRepeatingTimer(TimerTask task, long interval);
    void RemoveTask(TimerTask task);
    void RemoveAllTask();
}
