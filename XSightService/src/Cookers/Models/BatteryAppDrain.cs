#pragma warning disable CS1591

namespace XSightService.Cookers.Models;

/// <summary>
/// One app's time in the foreground (ms), the battery level it lost meanwhile (%) and how often it
/// came to the foreground in a period.
/// </summary>
public class BatteryAppDrain {
    public string packageName { get; }
    public long foregroundTime { get; }
    public int totalDrop { get; }
    public int visitCount { get; }

    public BatteryAppDrain(string packageName, long foregroundTime, int totalDrop, int visitCount) {
        this.packageName = packageName;
        this.foregroundTime = foregroundTime;
        this.totalDrop = totalDrop;
        this.visitCount = visitCount;
    }
}
