using XSightService.Model;

namespace XSightService.Scheduler
{
    /// <summary>
    /// class for on repeating timer implementation
    /// </summary>
    internal class RepeatingTimer : BaseTimer
    {
        private readonly Timer timer;

        /// <summary>
        /// Constructor to schedule timer. The task is executed immediately and then repeated.
        /// </summary>
        /// <param name="task">Task to be executed, can create a base class of TimerTask</param>
        /// <param name="interval">Time interval to be repeated</param>
        public RepeatingTimer(TimerTask task, long interval) :
            base(task)
        {
            // A due time of 0 runs the task immediately on a thread-pool thread, then every
            // interval milliseconds. If a run lasts longer than the interval, runs can overlap.
            timer = new Timer(ExecuteTask, null, 0, interval);
        }

        protected override void Dispose(bool disposing)
        {
            this.timer.Dispose();
        }
    }
}
