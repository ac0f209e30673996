/*
 * Minimal contract for a monitor that can be started and stopped.
 */
namespace XSightService.LiveView.Monitors.EventMonitors;

public interface IEventMonitor {
    void Start();
    void Stop();
}
