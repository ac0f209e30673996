using XSightService.Utils;

namespace XSightService.Collectors;

/// <summary>
/// A collector writes one kind of raw row. Start and Stop attach and detach its sources, Collect
/// writes the rows of a collection window and Clear deletes the rows of a window.
/// </summary>
public abstract class BaseCollector
{
    public abstract string GetName();
    public abstract void Start();
    public abstract void Stop();
    public abstract void Collect(TimePeriod period);
    public abstract void Clear(TimePeriod period);

    /// <summary>
    /// Returns null for a name with no collector, so callers must check. Each call builds a new
    /// instance.
    /// </summary>
    public static BaseCollector? GetCollector(string name) =>
        name switch
        {
            BatteryCollector.NAME => new BatteryCollector(),
            StorageUsageCollector.NAME => new StorageUsageCollector(),
            SignalStrengthCollector.NAME => new SignalStrengthCollector(),
            LocationCollector.NAME => new LocationCollector(),
            InstalledAppCollector.NAME => new InstalledAppCollector(),
            ForegroundAppCollector.NAME => new ForegroundAppCollector(),
            AppDataUsageCollector.NAME => new AppDataUsageCollector(),
            SmartBatteryCollector.NAME => new SmartBatteryCollector(),
            DeviceDropCollector.NAME => new DeviceDropCollector(),
            RamUsageCollector.NAME => new RamUsageCollector(),
            _ => null
        };
}
