/*
 * Identifies the six battery measures that a base cooker can handle.
 */
#pragma warning disable CS1591

namespace XSightService.Cookers;

public enum BaseCookerType {
    BatteryTemperature,
    BatteryLevel,
    BatteryHealth,
    BatteryChargeType,
    BatteryChargePattern,
    BatteryChargeCycle
}
