using System.Management;
using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using XSightService.Utils;

namespace XSightService.Collectors;

/// <summary>
/// Writes one RamUsageRaw per collection from Win32_OperatingSystem, in bytes.
/// </summary>
public class RamUsageCollector : BaseCollector
{
    private const string TAG = nameof(RamUsageCollector);
    public const string NAME = "ram_usage_collector";
    private const long KILO_BYTE = 1024;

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
        // TotalVisibleMemorySize and FreePhysicalMemory are both reported in kilobytes.
        long total = 0;
        long free = 0;
        try
        {
            var searcher = new ManagementObjectSearcher(new ObjectQuery("SELECT * FROM Win32_OperatingSystem"));
            foreach (ManagementObject mo in searcher.Get())
            {
                total += Convert.ToInt64(mo["TotalVisibleMemorySize"]) * KILO_BYTE;
                free += Convert.ToInt64(mo["FreePhysicalMemory"]) * KILO_BYTE;
            }
        }
        catch (ManagementException e)
        {
            Log.E(TAG, "memory query failed: " + e.Message);
        }
        // A failed query gives no total, and a row of zeros would read as full memory.
        if (total == 0) return;

        using var db = new XSightDbContext();
        db.RamUsageRaws.Insert(new RamUsageRaw(period.endTime, total, free));
    }

    public override void Clear(TimePeriod period)
    {
        using var db = new XSightDbContext();
        db.RamUsageRaws.DeleteByTime(period.startTime, period.endTime);
    }

    public override void Stop()
    {
        Log.D(TAG, "Stop");
    }
}
