using DataStore.Utils;
using XSightService.Model;

namespace XSightService.Scheduler
{
    /// <summary>
    /// base class for different timer implementations
    /// </summary>
    public abstract partial class BaseTimer : IDisposable
    {
        private static string TAG = "Timer";
        private readonly TimerTask task;

        public BaseTimer(TimerTask task)
        {
            this.task = task;
            // Errors the task reports through onError are logged under TAG.
            task.onError += OnError;
        }

        private void OnError(Exception e) {
            Log.E(TAG, e.ToString());
        }

        /// <summary>
        /// Thread-pool callback; the state argument is ignored. If the "completed" line is missing
        /// from the log, the task did not return.
        /// </summary>
        protected void ExecuteTask(object _)
        {
            Log.D(TAG, $"start ExecuteTask {task.GetName()} {task.GetHashCode()}");
            task.Execute();
            Log.D(TAG, $"completed ExecuteTask {task.GetName()} {task.GetHashCode()}");
        }

        protected abstract void Dispose(bool disposing);

        /// <summary>
        /// Subclasses release their Timer in Dispose(bool). There is no finalizer, so a timer not
        /// disposed here keeps firing until collected.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
