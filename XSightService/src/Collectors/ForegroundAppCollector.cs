using System.Diagnostics;
using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using XSightService.Controllers;
using XSightService.Utils;

namespace XSightService.Collectors;

/// <summary>
/// Starts the notify-icon pipe, which reports each process that comes to the foreground, and
/// writes the reports of a window to ForegroundApplicationRaws at its collection. The app id is the
/// lower-cased executable path, the key of InstalledAppRaws.
/// </summary>
public class ForegroundAppCollector : BaseCollector
{
    private const string TAG = nameof(ForegroundAppCollector);
    public const string NAME = "foreground_app_collector";
    private readonly PendingRaws<ForegroundApplicationRaw> pendingRaws = new(db => db.ForegroundApplicationRaws);

    public override string GetName()
    {
        return NAME;
    }

    public override void Start()
    {
        Log.D(TAG, "Start");
        NotifyAppController.instance.onNewForegroundApp += OnNewForegroundApp;
        NotifyAppController.instance.Start();
    }

    private void OnNewForegroundApp(object? sender, ProcessIdRaw processIdRaw)
    {
        var appId = GetAppId(processIdRaw.processId);
        if (appId == null) return;
        // The app's own time is used when it sent one.
        var time = processIdRaw.time > 0 ? processIdRaw.time : Util.GetCurrentTimeMillis;
        pendingRaws.Add(new ForegroundApplicationRaw(time, appId));
    }

    /// <summary>
    /// Null when the process has already exited or its image cannot be read.
    /// </summary>
    private static string? GetAppId(int processId)
    {
        try
        {
            using var process = Process.GetProcessById(processId);
            return process.MainModule?.FileName?.ToLower();
        }
        catch (Exception e)
        {
            Log.D(TAG, $"no executable for process {processId}: {e.Message}");
            return null;
        }
    }

    public override void Collect(TimePeriod period)
    {
        pendingRaws.Write(period.endTime);
    }

    public override void Clear(TimePeriod period)
    {
        pendingRaws.Clear(period);
    }

    public override void Stop()
    {
        Log.D(TAG, "Stop");
        NotifyAppController.instance.onNewForegroundApp -= OnNewForegroundApp;
        NotifyAppController.instance.Stop();
        pendingRaws.Write(long.MaxValue);
    }
}
