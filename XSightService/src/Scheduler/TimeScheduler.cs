using DataStore.Utils;
using XSightService.Model;

namespace XSightService.Scheduler
{
    /// <summary>
    /// Default implemetation of IScheduler
    /// </summary>
    public class TimeScheduler : IScheduler
    {
        private const string TAG = "TimeScheduler";
        private static readonly object LOCK_OBJ = new object();
        private static TimeScheduler? timeScheduler;
        /// <summary>
        /// Holds at most one timer per task, keyed by the task's own equality.
        /// </summary>
        private readonly Dictionary<TimerTask, BaseTimer> runningTasks = new Dictionary<TimerTask, BaseTimer>();

        private TimeScheduler() { }

        public static IScheduler instance
        {
            get
            {
                lock (LOCK_OBJ)
                {
                    if (timeScheduler == null)
                    {
                        timeScheduler = new TimeScheduler();
                    }
                    return timeScheduler;
                }
            }
        }

        public void ScheduleSingleTimer(TimerTask task, long delay)
        {
            Log.D(TAG, $"ScheduleSingleTimer {task.GetName()} {task.GetHashCode()}");
            // Any timer already held for this task is disposed and replaced. Scheduling the same
            // task again restarts it rather than adding a second timer.
            SingleTimer singleTimer = new SingleTimer(task, delay);
            RemoveTask(task);
            this.runningTasks.Add(task, singleTimer);
        }

        public void ScheduleRepeatingTimer(TimerTask task, long interval)
        {
            Log.D(TAG, $"ScheduleRepeatingTimer {task.GetName()} {task.GetHashCode()}");
            RepeatingTimer repeatingTimer = new RepeatingTimer(task, interval);
            RemoveTask(task);
            this.runningTasks.Add(task, repeatingTimer);
        }

        /// <summary>
        /// Does nothing when the task is not scheduled.
        /// </summary>
        public void RemoveTask(TimerTask task)
        {
            if (this.runningTasks.ContainsKey(task))
            {
                Log.D(TAG, $"RemoveTask {task.GetName()} {task.GetHashCode()}");
                this.runningTasks[task].Dispose();
                this.runningTasks.Remove(task);
            }
        }

        public void RemoveAllTask()
        {
            // On .NET 6, Dictionary allows Remove while its keys are being enumerated, so every
            // entry is disposed and dropped in one pass.
            foreach (TimerTask task in this.runningTasks.Keys)
            {
                this.runningTasks[task].Dispose();
                this.runningTasks.Remove(task);
            }
        }
    }
}
