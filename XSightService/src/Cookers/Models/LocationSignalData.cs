#pragma warning disable CS1591

using XSightService.Cookers.Location;

namespace XSightService.Cookers.Models;

/// <summary>
/// Position with the cellular and Wi-Fi signal at collectedDate. signalStrength and
/// wifiSignalStrength hold SignalStrength values; a negative wifiSignalStrength means no Wi-Fi.
/// networkGen is the cellular network type as the signal collector stored it.
/// </summary>
public class LocationSignalData {
    public long collectedDate { get; set; }
    public double latitude { get; set; }
    public double longitude { get; set; }
    public string networkGen { get; set; } = string.Empty;
    public int signalStrength { get; set; } = (int)SignalStrength.NO_DATA;
    public bool isRoaming { get; set; }
    public int wifiSignalStrength { get; set; } = -1;
    public string ssid { get; set; } = string.Empty;
    public string bssid { get; set; } = string.Empty;
}
