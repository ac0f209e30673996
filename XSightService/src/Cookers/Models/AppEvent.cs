#pragma warning disable CS1591

namespace XSightService.Cookers.Models;

/// <summary>
/// One app event; eventType holds an AppStatus value and appStorage is in bytes.
/// </summary>
public class AppEvent {
    public string packageName { get; }
    public string appName { get; }
    public long versionCode { get; }
    public string versionName { get; }
    public long eventTime { get; }
    /// <summary>
    /// eventType is the only settable member, so an event can be reclassified after construction
    /// while everything else stays fixed.
    /// </summary>
    public int eventType { get; set; }
    public bool isSystem { get; }
    public bool isBrowser { get; }
    /// <summary>
    /// A size of 0 is stored like any other value, so it cannot be told apart from a missing
    /// storage reading.
    /// </summary>
    public long appStorage { get; }

    public AppEvent(string packageName, string appName, long versionCode, string versionName, long eventTime,
        int eventType, bool isSystem, bool isBrowser, long appStorage) {
        this.packageName = packageName;
        this.appName = appName;
        this.versionCode = versionCode;
        this.versionName = versionName;
        this.eventTime = eventTime;
        this.eventType = eventType;
        this.isSystem = isSystem;
        this.isBrowser = isBrowser;
        this.appStorage = appStorage;
    }
}
