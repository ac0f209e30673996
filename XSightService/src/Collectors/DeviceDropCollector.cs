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
    private readonly PendingRaws<DeviceDropRaw> pendingRaws = new(db => db.DeviceDropRaws);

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
        // Only the time is copied into a new raw, so later changes to the event's object do not
        // reach the pending list.
        pendingRaws.Add(new DeviceDropRaw(deviceDropRaw.time));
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
        // Unsubscribing comes before the final write, so no drop can be added after it.
        DeviceDropReportReceiver.instance.StopReceiver(OnDeviceDrop);
        // long.MaxValue is the largest cut-off the write can take, so no pending drop is left out.
        pendingRaws.Write(long.MaxValue);
    }
}
