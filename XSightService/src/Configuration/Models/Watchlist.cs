/*
 * Reads nineteen watchlist settings from the server's config entries in one constructor pass and
 * exposes them as read-only properties, so new settings need a new instance. Each key constant is
 * the entry name for the property of the same name. Eighteen settings are ints that fall back to
 * 0. The drop window alone is nullable and keeps null when absent.
 */
using XSightService.Configuration.Utils;
using Newtonsoft.Json;

namespace XSightService.Configuration.Models;

/// <summary>
/// Watchlist thresholds. 0 means off. WatchlistController builds evaluators only for nonzero
/// memory, storage, battery depletion and drop values.
/// </summary>
public class Watchlist
{
    /// <summary>
    /// Each key string is passed as-is to ConfigUtil.FindConfig, so changing a constant changes
    /// which server entry feeds the property.
    /// </summary>
    public const string CONFIG_SCREEN_BRIGHTNESS = "offScreenBrightness";
    public const string CONFIG_DOZE_MODE = "deepDozeMode";
    public const string CONFIG_LOW_POWER = "lowPowerSaver";
    public const string CONFIG_GNSS_ON = "gnssOn";
    public const string CONFIG_WIFI_SCAN = "wifiScanningOn";
    public const string CONFIG_NFC_SCAN = "nfcScanningOn";
    public const string CONFIG_RADIO_ACTIVITY = "radioActivity";
    public const string CONFIG_SYNCS = "syncs";
    public const string CONFIG_SCREEN_TIME = "screenTime";
    public const string CONFIG_OLD_OS = "oldOs";
    public const string CONFIG_PING = "ping";
    public const string CONFIG_TRACEROUTE = "traceroute";
    public const string CONFIG_DNS = "dnslookup";
    public const string CONFIG_BACKGROUND_DATA = "backgroundData";
    public const string CONFIG_BATTERY_DEPL = "batteryDepletionPerHour";
    public const string CONFIG_STORAGE = "availableStorage";
    public const string CONFIG_MEMORY = "availableMemory";
    public const string CONFIG_DEVICE_DROPPED = "deviceDrop";
    public const string CONFIG_DEVICE_DROP_WINDOW = "deviceDropWindow";


    /// <summary>
    /// Each missing, disabled or valueless key yields 0. A non-integer value such as "abc" or "2.5"
    /// throws. Example: {name:"availableMemory", value:"20"} gives 20, or 0 when isEnabled is
    /// false.
    /// </summary>
    public Watchlist(List<ConfigValues> configValues)
    {
        offScreenBrightness = ConfigUtil.FindConfig<int>(CONFIG_SCREEN_BRIGHTNESS, configValues) ?? 0;
        deepDozeMode = ConfigUtil.FindConfig<int>(CONFIG_DOZE_MODE, configValues) ?? 0;
        lowPowerSaver = ConfigUtil.FindConfig<int>(CONFIG_LOW_POWER, configValues) ?? 0;
        gnssOn = ConfigUtil.FindConfig<int>(CONFIG_GNSS_ON, configValues) ?? 0;
        wifiScanningOn = ConfigUtil.FindConfig<int>(CONFIG_WIFI_SCAN, configValues) ?? 0;
        nfcScanningOn = ConfigUtil.FindConfig<int>(CONFIG_NFC_SCAN, configValues) ?? 0;
        radioActivity = ConfigUtil.FindConfig<int>(CONFIG_RADIO_ACTIVITY, configValues) ?? 0;
        syncs = ConfigUtil.FindConfig<int>(CONFIG_SYNCS, configValues) ?? 0;
        screenTime = ConfigUtil.FindConfig<int>(CONFIG_SCREEN_TIME, configValues) ?? 0;
        oldOs = ConfigUtil.FindConfig<int>(CONFIG_OLD_OS, configValues) ?? 0;
        ping = ConfigUtil.FindConfig<int>(CONFIG_PING, configValues) ?? 0;
        traceroute = ConfigUtil.FindConfig<int>(CONFIG_TRACEROUTE, configValues) ?? 0;
        dnslookup = ConfigUtil.FindConfig<int>(CONFIG_DNS, configValues) ?? 0;
        backgroundData = ConfigUtil.FindConfig<int>(CONFIG_BACKGROUND_DATA, configValues) ?? 0;
        // Example: a missing key gives null, the ?? turns it into 0, and WatchlistController then
        // creates no battery discharge evaluator. A missing key and an explicit 0 therefore behave
        // the same.
        batteryDepletionPerHour = ConfigUtil.FindConfig<int>(CONFIG_BATTERY_DEPL, configValues) ?? 0;
        availableStorage = ConfigUtil.FindConfig<int>(CONFIG_STORAGE, configValues) ?? 0;
        availableMemory = ConfigUtil.FindConfig<int>(CONFIG_MEMORY, configValues) ?? 0;
        // deviceDrop alone decides in InitWatchlistEvaluators whether the drop evaluator is added.
        // The window below is not checked there, so a window with deviceDrop at 0 adds nothing.
        deviceDrop = ConfigUtil.FindConfig<int>(CONFIG_DEVICE_DROPPED, configValues) ?? 0;
        // There is no ?? fallback here. A missing, disabled or valueless key leaves null rather
        // than 0, so a reader can tell an unset window from an explicit 0.
        deviceDropWindow = ConfigUtil.FindConfig<int>(CONFIG_DEVICE_DROP_WINDOW, configValues);
    }

    public int offScreenBrightness { get; }
    public int deepDozeMode { get; }
    public int lowPowerSaver { get; }
    public int gnssOn { get; }
    public int wifiScanningOn { get; }
    public int nfcScanningOn { get; }
    public int radioActivity { get; }
    public int syncs { get; }
    public int screenTime { get; }
    public int oldOs { get; }
    public int ping { get; }
    public int traceroute { get; }
    public int dnslookup { get; }
    public int backgroundData { get; }
    public int batteryDepletionPerHour { get; }
    public int availableStorage { get; }
    public int availableMemory { get; }
    public int deviceDrop { get; }
    public int? deviceDropWindow { get; }
}
