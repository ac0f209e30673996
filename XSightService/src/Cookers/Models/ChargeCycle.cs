#pragma warning disable CS1591

namespace XSightService.Cookers.Models;

/// <summary>
/// Battery level lost (%) in a period and the seconds spent losing it.
/// </summary>
public class ChargeCycle {
    public int totalDischargeTimeSec { get; }
    public int totalDischarge { get; }

    public ChargeCycle(int totalDischargeTimeSec, int totalDischarge) {
        this.totalDischargeTimeSec = totalDischargeTimeSec;
        this.totalDischarge = totalDischarge;
    }
}
