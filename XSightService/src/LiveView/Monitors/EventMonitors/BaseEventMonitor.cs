/*
 * Gives subclasses a helper that starts any IEventMonitor by calling its Start.
 */
namespace XSightService.LiveView.Monitors.EventMonitors
{
    public abstract class BaseEventMonitor
    {
        protected void Start(IEventMonitor monitor)
        {
            monitor.Start();
        }
    }
}
