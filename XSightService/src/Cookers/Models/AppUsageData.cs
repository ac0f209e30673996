#pragma warning disable CS1591

namespace XSightService.Cookers.Models;

/// <summary>
/// Bytes one app sent and received over one connection type in a period. connectionTypeId holds a
/// ConnectionType value.
/// </summary>
public class AppUsageData {
    public string packageName { get; }
    public int connectionTypeId { get; }
    public bool roaming { get; }
    public long upload { get; }
    public long download { get; }

    public AppUsageData(string packageName, int connectionTypeId, bool roaming, long upload, long download) {
        this.packageName = packageName;
        this.connectionTypeId = connectionTypeId;
        this.roaming = roaming;
        this.upload = upload;
        this.download = download;
    }
}
