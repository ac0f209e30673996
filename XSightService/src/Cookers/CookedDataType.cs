/*
 * Categories of cooked data: battery, smart and data usage, applications and location.
 */
#pragma warning disable 1591
namespace XSightService.Cookers;

public enum CookedDataType {
    BatteryUsed,
    SmartUsed,
    DataUsed,
    Application,
    Location
}
