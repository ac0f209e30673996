#pragma warning disable CS1591

using Newtonsoft.Json;

namespace XSightService.Cookers.Models;

/// <summary>
/// The device's fixed description. ToString gives its JSON, which is stored and compared to tell
/// whether the description changed.
/// </summary>
public class DeviceInfo {
    public string deviceId { get; set; } = string.Empty;
    public string osVersion { get; set; } = string.Empty;
    public string carrier { get; set; } = string.Empty;
    public int batterySize { get; set; }
    public string manufacturer { get; set; } = string.Empty;
    public string model { get; set; } = string.Empty;
    public long internalStorage { get; set; }
    public long systemStorage { get; set; }

    public override string ToString() {
        return JsonConvert.SerializeObject(this);
    }
}
