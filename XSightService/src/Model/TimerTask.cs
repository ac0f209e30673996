/*
 * Wraps an action so a scheduler can run it with hooks. Execute passes any exception to onError,
 * or swallows it when no handler is set, and always calls onFinish afterwards. Equality and
 * hashing use the first delegate's target and method, so two wrappers of the same method on the
 * same object compare equal.
 */
using System;

namespace XSightService.Model
{
    public class TimerTask
    {
        private readonly Action task;
        public Action<Exception> onError { get; set; }
        public Action onFinish { get; set; }

        public TimerTask(Action task)
        {
            this.task = task;
        }

        public void Execute()
        {
            try
            {
                task();
            }
            catch (Exception e)
            {
                onError?.Invoke(e);
            }
            finally
            {
                onFinish?.Invoke();
            }
        }

        public override int GetHashCode()
        {
            return (task.GetInvocationList()[0].Target?.GetHashCode() ?? 0)*33 + task.GetInvocationList()[0].Method.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is TimerTask other && other.task.GetInvocationList()[0].Equals(task.GetInvocationList()[0]);
        }

        public string GetName()
        {
            return task.Method.Name;
        }
    }
}
