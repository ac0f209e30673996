// Stand-in for the Windows host API (WMI events, System.Management.ManagementEventWatcher): the
// power events of Win32_PowerManagementEvent, worked out from the "power" member of the device
// file, whose "state" is "awake" or "asleep".
using Newtonsoft.Json.Linq;
using Stubs;

namespace System.Management;

public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

public class EventArrivedEventArgs : EventArgs
{
    internal EventArrivedEventArgs(ManagementBaseObject newEvent)
    {
        NewEvent = newEvent;
    }

    public ManagementBaseObject NewEvent { get; }
}

/// <summary>
/// Going asleep raises EventType 4 (entering suspend); waking raises 7 (resume from suspend) and
/// then 18 (resume automatic), as Windows does. Only Win32_PowerManagementEvent is known: another
/// class fails in Start.
/// </summary>
public class ManagementEventWatcher : IDisposable
{
    private const string SECTION = "power";
    private const string POWER_EVENT_CLASS = "Win32_PowerManagementEvent";
    private const string STATE_ASLEEP = "asleep";
    private const int EVENT_ENTERING_SUSPEND = 4;
    private const int EVENT_RESUME_FROM_SUSPEND = 7;
    private const int EVENT_RESUME_AUTOMATIC = 18;
    private readonly string query;
    private bool started;

    public event EventArrivedEventHandler? EventArrived;

    public ManagementEventWatcher(string query)
    {
        this.query = query;
    }

    public void Start()
    {
        if (!query.Contains(POWER_EVENT_CLASS, StringComparison.OrdinalIgnoreCase))
        {
            throw new ManagementException("Invalid class");
        }
        if (!started)
        {
            started = true;
            DeviceFile.Changed += OnDeviceFileChanged;
        }
    }

    public void Stop()
    {
        if (started)
        {
            started = false;
            DeviceFile.Changed -= OnDeviceFileChanged;
        }
    }

    public void Dispose()
    {
        Stop();
        GC.SuppressFinalize(this);
    }

    private void OnDeviceFileChanged(JObject before, JObject after)
    {
        var wasAsleep = IsAsleep(before);
        var isAsleep = IsAsleep(after);
        if (wasAsleep == isAsleep)
        {
            return;
        }
        var eventTypes = isAsleep
            ? new[] { EVENT_ENTERING_SUSPEND }
            : new[] { EVENT_RESUME_FROM_SUSPEND, EVENT_RESUME_AUTOMATIC };
        foreach (var eventType in eventTypes)
        {
            EventArrived?.Invoke(this, new EventArrivedEventArgs(new ManagementBaseObject(new JObject
            {
                ["EventType"] = eventType
            })));
        }
    }

    private static bool IsAsleep(JObject root) =>
        string.Equals((string?)root[SECTION]?["state"], STATE_ASLEEP, StringComparison.OrdinalIgnoreCase);
}
