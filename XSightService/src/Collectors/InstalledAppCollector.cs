using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using XSightService.Collectors.Helpers;
using XSightService.Utils;

namespace XSightService.Collectors;

/// <summary>
/// Keeps InstalledAppRaws as the latest list of browsers, desktop programs and store packages, and
/// records what changed since the previous list: installs, updates and uninstalls in
/// AppsStatusChangeRaws ("0" marks the absent version) and storage changes in AppStorageUseRaws.
/// Both tables hold one row per app id.
/// </summary>
public class InstalledAppCollector : BaseCollector
{
    private const string TAG = nameof(InstalledAppCollector);
    public const string NAME = "installed_app_collector";
    private const string ABSENT_VERSION = "0";

    public override string GetName()
    {
        return NAME;
    }

    public override void Start()
    {
        Log.D(TAG, "Start");
    }

    public override void Collect(TimePeriod period)
    {
        List<InstalledAppRaw> currentApps;
        try
        {
            // Browsers come first, so a browser also listed as a desktop program keeps its browser
            // flag. One row per executable path, the table's key.
            currentApps = BrowserAppUtils.GetApps()
                .Concat(ClassicAppUtils.GetApps())
                .Concat(StoreAppUtils.GetApps())
                .DistinctBy(it => it.executablePath)
                .ToList();
        }
        catch (Exception e)
        {
            // A partial list would read as uninstalls, so a failed listing changes nothing.
            Log.E(TAG, "app listing failed: " + e.Message);
            return;
        }

        using var db = new XSightDbContext();
        var previousApps = db.InstalledAppRaws.GetAll().ToList();
        // The first list after a start or a clear only records itself.
        if (previousApps.Count > 0)
        {
            RecordChanges(db, period.endTime, FirstPerAppId(previousApps), FirstPerAppId(currentApps));
        }

        db.InstalledAppRaws.DeleteAll();
        db.InstalledAppRaws.Insert(currentApps);
        Log.D(TAG, $"{currentApps.Count} installed apps");
    }

    private static Dictionary<string, InstalledAppRaw> FirstPerAppId(IEnumerable<InstalledAppRaw> apps)
    {
        return apps.Where(it => it.appId != null).GroupBy(it => it.appId).ToDictionary(it => it.Key, it => it.First());
    }

    private static void RecordChanges(XSightDbContext db, long time,
        Dictionary<string, InstalledAppRaw> previousApps, Dictionary<string, InstalledAppRaw> currentApps)
    {
        var lastCookEnd = DbUtil.GetCookerLastRun();
        foreach (var (appId, app) in currentApps)
        {
            previousApps.TryGetValue(appId, out var previous);
            var oldVersion = previous?.version ?? ABSENT_VERSION;
            if (oldVersion != app.version)
            {
                RecordStatusChange(db, time, lastCookEnd, app, oldVersion, app.version);
            }
            if (previous == null || GetStorage(previous) != GetStorage(app))
            {
                db.AppStorageUseRaws.InsertOrReplace(new AppStorageUseRaw(time, app.appId, app.appName,
                    app.isStoreApp, app.appStorageUse, app.dataStorageUse, app.cacheStorageUse,
                    app.externalStorageUse));
            }
        }

        foreach (var (appId, previous) in previousApps)
        {
            if (!currentApps.ContainsKey(appId))
            {
                RecordStatusChange(db, time, lastCookEnd, previous, previous.version, ABSENT_VERSION);
            }
        }
    }

    /// <summary>
    /// A change not yet cooked keeps its old version, so an install followed by an update still
    /// reads as an install, and an install followed by an uninstall reads as no change.
    /// </summary>
    private static void RecordStatusChange(XSightDbContext db, long time, long lastCookEnd, InstalledAppRaw app,
        string oldVersion, string newVersion)
    {
        var uncooked = db.AppsStatusChangeRaws.GetAll()
            .FirstOrDefault(it => it.appId == app.appId && it.time > lastCookEnd);
        if (uncooked != null) oldVersion = uncooked.oldVersion;
        Log.D(TAG, $"app {app.appId} changed from {oldVersion} to {newVersion}");
        db.AppsStatusChangeRaws.InsertOrReplace(new AppsStatusChangeRaw(time, app.appId, app.appName,
            app.isStoreApp, oldVersion, newVersion, app.isSystem, app.isBrowser, app.title, app.appStorageUse,
            app.dataStorageUse, app.cacheStorageUse, app.externalStorageUse));
    }

    private static long GetStorage(InstalledAppRaw app)
    {
        return app.appStorageUse + app.dataStorageUse + app.cacheStorageUse + app.externalStorageUse;
    }

    /// <summary>
    /// A clear that reaches the last collection is the collector being dropped, so the installed
    /// list goes too; the retention clear, 14 days back, keeps it.
    /// </summary>
    public override void Clear(TimePeriod period)
    {
        using var db = new XSightDbContext();
        db.AppsStatusChangeRaws.DeleteByTime(period.startTime, period.endTime);
        db.AppStorageUseRaws.DeleteByTime(period.startTime, period.endTime);
        if (period.endTime >= DbUtil.GetCollectorLastRun())
        {
            db.InstalledAppRaws.DeleteAll();
        }
    }

    public override void Stop()
    {
        Log.D(TAG, "Stop");
    }
}
