#pragma warning disable CS1591

using XSightService.Utils;

namespace XSightService.Cookers.Models;

/// <summary>
/// Battery, storage and roaming figures of one period. freeStorage is in bytes, roamingDuration in
/// milliseconds.
/// </summary>
public class DeviceData {
    public TimePeriod timePeriod { get; }
    public int level { get; set; }
    public int chargeType { get; set; }
    public ChargeCycle chargeCycle { get; set; } = new ChargeCycle(0, 0);
    public int chargePattern { get; set; }
    public int temperature { get; set; }
    public int batteryHealth { get; set; }
    public long freeStorage { get; set; }
    public long roamingDuration { get; set; }

    public DeviceData(TimePeriod timePeriod) {
        this.timePeriod = timePeriod;
    }
}
