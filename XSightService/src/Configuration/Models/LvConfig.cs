using XSightService.Configuration.Utils;

namespace XSightService.Configuration.Models;

/// <summary>
/// Live View settings. batteryDrop is the % lost within an hour that raises "Battery Drop",
/// deviceDrop the number of drops let pass before "Device Drop", dataStoreTime the seconds of
/// readings kept per topic.
/// </summary>
public class LvConfig
{
    private const int DEFAULT_BATTERY_DROP = 10;
    private const int DEFAULT_DEVICE_DROP = 0;
    public const int DEFAULT_DATA_STORE_TIME = 600;

    public const string CONFIG_BATTERY_DROP = "batteryDrop";
    public const string CONFIG_DEVICE_DROP = "deviceDrop";
    public const string CONFIG_DATA_STORE_TIME = "dataStoreTime";

    public LvConfig(List<ConfigValues> configValues)
    {
        batteryDrop = ConfigUtil.FindConfig<int>(CONFIG_BATTERY_DROP, configValues) ?? DEFAULT_BATTERY_DROP;
        deviceDrop = ConfigUtil.FindConfig<int>(CONFIG_DEVICE_DROP, configValues) ?? DEFAULT_DEVICE_DROP;
        dataStoreTime = ConfigUtil.FindConfig<int>(CONFIG_DATA_STORE_TIME, configValues) ?? DEFAULT_DATA_STORE_TIME;
    }

    public int batteryDrop { get; }
    public int deviceDrop { get; }
    public int dataStoreTime { get; }
}
