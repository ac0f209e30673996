using System.Diagnostics;
using DataStore.Utils;

namespace XSightService.Utils;

/// <summary>
/// Writes the service's start, stop and unhandled errors to the Windows Application event log
/// under SOURCE. Off Windows, or when the source cannot be opened, they go to the service log.
/// </summary>
public class EventLogManager
{
    private const string TAG = nameof(EventLogManager);
    private const string SOURCE = "XSightService";
    private const string LOG_NAME = "Application";
    private readonly EventLog? eventLog;

    public EventLogManager()
    {
        if (OperatingSystem.IsWindows())
        {
            try
            {
                // Creating a source needs administrator rights, which the service has.
                if (!EventLog.SourceExists(SOURCE))
                    EventLog.CreateEventSource(SOURCE, LOG_NAME);
                eventLog = new EventLog(LOG_NAME) { Source = SOURCE };
            }
            catch (Exception e)
            {
                Log.W(TAG, "event log unavailable: " + e.Message);
            }
        }

        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        Write("XSight service starting", false);
    }

    private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        Write("XSight service error: " + e.ExceptionObject, true);
    }

    private void Write(string message, bool isError)
    {
        if (OperatingSystem.IsWindows() && eventLog != null)
        {
            eventLog.WriteEntry(message, isError ? EventLogEntryType.Error : EventLogEntryType.Information);
            return;
        }

        if (isError)
            Log.E(TAG, message);
        else
            Log.I(TAG, message);
    }

    public void Close()
    {
        Write("XSight service stopped", false);
        AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;
        if (OperatingSystem.IsWindows())
            eventLog?.Dispose();
    }
}
