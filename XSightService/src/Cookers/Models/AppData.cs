#pragma warning disable CS1591

namespace XSightService.Cookers.Models;

/// <summary>
/// One app's traffic (bytes), foreground time (ms), battery drop (%) and visits in the period that
/// starts at startTime.
/// </summary>
public class AppData {
    public long startTime { get; set; }
    public string packageName { get; set; } = string.Empty;
    public int connectionTypeId { get; set; }
    public long upload { get; set; }
    public long download { get; set; }
    public long foregroundTime { get; set; }
    public int appDrain { get; set; }
    public int visitCount { get; set; }

    public AppData(long startTime) {
        this.startTime = startTime;
    }
}
