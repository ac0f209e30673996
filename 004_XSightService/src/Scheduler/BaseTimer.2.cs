namespace XSightService.Scheduler
{
    using DataStore.Utils;
    using System;
    using System.Reflection.Emit;
    using System.Runtime.ExceptionServices;
    using XSightService.Model;

    public abstract class BaseTimer : IDisposable
    {
        private const string TAG = "BaseTimer";
        private readonly TimerTask task;

        protected BaseTimer(TimerTask task)
        {
            this.task = task;
            // Errors the task reports through onError are logged under TAG.
            task.onError += OnError;
        }

        private void OnError(Exception e) {
            Log.E(TAG, e.ToString());
        }

        /// <summary>
        /// Takes an object so it fits a timer callback; the state argument is ignored.
        /// </summary>
        protected void ExecuteTask(object info)
        {
            task.Execute();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Subclasses do their cleanup here; disposing is true when called from Dispose.
        /// </summary>
        protected abstract void Dispose(bool disposing);
    }
}
