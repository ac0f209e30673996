using System.Management;
using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using XSightService.Utils;

namespace XSightService.Collectors;

/// <summary>
/// Writes one StorageUsageRaw per collection from Win32_LogicalDisk, in bytes: local disks count
/// as internal storage, removable disks as external.
/// </summary>
public class StorageUsageCollector : BaseCollector
{
    private const string TAG = nameof(StorageUsageCollector);
    public const string NAME = "storage_usage_collector";
    private const int DRIVE_TYPE_REMOVABLE = 2;
    private const int DRIVE_TYPE_LOCAL_DISK = 3;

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
        long internalTotal = 0, internalFree = 0, externalTotal = 0, externalFree = 0;
        try
        {
            var searcher = new ManagementObjectSearcher(
                new ObjectQuery("SELECT * FROM Win32_LogicalDisk"));
            foreach (ManagementObject disk in searcher.Get())
            {
                // A removable drive without media reports no size, which reads as 0.
                var size = Convert.ToInt64(disk["Size"]);
                var freeSpace = Convert.ToInt64(disk["FreeSpace"]);
                switch (Convert.ToInt32(disk["DriveType"]))
                {
                    case DRIVE_TYPE_LOCAL_DISK:
                        internalTotal += size;
                        internalFree += freeSpace;
                        break;
                    case DRIVE_TYPE_REMOVABLE:
                        externalTotal += size;
                        externalFree += freeSpace;
                        break;
                }
            }
        }
        catch (ManagementException e)
        {
            Log.E(TAG, "disk query failed: " + e.Message);
        }
        // A failed query gives no total, and a row of zeros would read as full storage.
        if (internalTotal == 0) return;

        using var db = new XSightDbContext();
        db.StorageUsageRaws.Insert(new StorageUsageRaw(period.endTime, internalTotal, internalFree,
            externalTotal, externalFree));
    }

    public override void Clear(TimePeriod period)
    {
        using var db = new XSightDbContext();
        db.StorageUsageRaws.DeleteByTime(period.startTime, period.endTime);
    }

    public override void Stop()
    {
        Log.D(TAG, "Stop");
    }
}
