using XSightService.Model;

namespace XSightService.Scheduler
{
    /// <summary>
    /// class for on single execution timer implementation
    /// </summary>
    internal class SingleTimer : BaseTimer
    {
        private readonly Timer timer;

        /// <summary>
        /// Constructor for single time timer schedule.
        /// </summary>
        /// <param name="task">Task to be executed, can create a base class of TimerTask</param>
        /// <param name="delay">Initial time delay (in milliseconds) before timer starts. It execute immediately if set 0</param>
        public SingleTimer(TimerTask task, long delay) :
            base(task)
        {
            // A period of -1 (Timeout.Infinite) disables repetition, so the task runs once after
            // delay milliseconds. A delay of 0 runs it at once.
            timer = new Timer(ExecuteTask, null, delay, Timeout.Infinite);
        }

        protected override void Dispose(bool disposing)
        {
            this.timer.Dispose();
        }
    }
}
