using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using XSightService.Utils;
using XSightService.Utils.BatteryUtils;

namespace XSightService.Collectors;

/// <summary>
/// Writes every battery report to BatteryRaws: the ones the system raises when the battery
/// changes and the one requested at each collection, stamped with the window's end.
/// </summary>
public class BatteryCollector : BaseCollector
{
    private const string TAG = nameof(BatteryCollector);
    public const string NAME = "battery_collector";

    public override string GetName()
    {
        return NAME;
    }

    public override void Start()
    {
        Log.D(TAG, "Start");
        BatteryReportReceiver.instance.StartReceiver(OnBatteryReport);
    }

    private void OnBatteryReport(object? sender, BatteryRaw batteryRaw)
    {
        using var db = new XSightDbContext();
        db.BatteryRaws.Insert(batteryRaw);
    }

    public override void Collect(TimePeriod period)
    {
        BatteryReportReceiver.instance.CollectReceiver(period);
    }

    public override void Clear(TimePeriod period)
    {
        using var db = new XSightDbContext();
        db.BatteryRaws.DeleteByTime(period.startTime, period.endTime);
    }

    public override void Stop()
    {
        Log.D(TAG, "Stop");
        BatteryReportReceiver.instance.StopReceiver(OnBatteryReport);
    }
}
