using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using XSightService.Utils;
using XSightService.Utils.DeviceDropUtils;

namespace XSightService.Collectors;

/// <summary>
/// Keeps each drop the accelerometer watcher reports and writes the drops of a window to
/// DeviceDropRaws at its collection.
/// </summary>
public class DeviceDropCollector : BaseCollector
{
    private const string TAG = nameof(DeviceDropCollector);
    public const string NAME = "device_drop_collector";
    private readonly List<DeviceDropRaw> pendingRaws = new();

    public override string GetName()
    {
        return NAME;
    }

    public override void Start()
    {
        Log.D(TAG, "Start");
        DeviceDropReportReceiver.instance.StartReceiver(OnDeviceDrop);
    }

    private void OnDeviceDrop(object? sender, DeviceDropRaw deviceDropRaw)
    {
        Log.D(TAG, "device drop at " + deviceDropRaw.time);
        lock (pendingRaws)
        {
            pendingRaws.Add(new DeviceDropRaw(deviceDropRaw.time));
        }
    }

    public override void Collect(TimePeriod period)
    {
        lock (pendingRaws)
        {
            WritePending(period.endTime);
        }
    }

    private void WritePending(long endTime)
    {
        var toWrite = pendingRaws.Where(it => it.time <= endTime).ToList();
        if (toWrite.Count == 0) return;
        using var db = new XSightDbContext();
        db.DeviceDropRaws.Insert(toWrite);
        pendingRaws.RemoveAll(it => it.time <= endTime);
    }

    public override void Clear(TimePeriod period)
    {
        lock (pendingRaws)
        {
            pendingRaws.RemoveAll(it => it.time > period.startTime && it.time <= period.endTime);
        }
        using var db = new XSightDbContext();
        db.DeviceDropRaws.DeleteByTime(period.startTime, period.endTime);
    }

    public override void Stop()
    {
        Log.D(TAG, "Stop");
        DeviceDropReportReceiver.instance.StopReceiver(OnDeviceDrop);
        lock (pendingRaws)
        {
            WritePending(long.MaxValue);
        }
    }
}
