#pragma warning disable CS1591

namespace XSightService.Cookers.Models;

/// <summary>
/// Connection an app's traffic went over, as the sub-cookers read it from the stored network type.
/// </summary>
public enum ConnectionType {
    Wifi,
    MobileData,
    Ethernet,
    Others
}
