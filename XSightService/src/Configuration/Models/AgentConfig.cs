/*
 * Builds a read-only agent profile from a list of named config entries. Any entry that is absent
 * or disabled falls back to a built-in default, and the same list is passed to Watchlist for its
 * threshold settings.
 */
using XSightService.Configuration.Utils;

namespace XSightService.Configuration.Models;

public class AgentConfig
{
    /// <summary>
    /// These fallbacks apply when the matching entry is missing or has isEnabled set to false.
    /// </summary>
    private const int DEFAULT_COLLECTOR_PERIOD = 15;
    private const int DEFAULT_LOCATION_THRESHOLD = 50;
    private const int DEFAULT_MAX_LOCATION_READING = 4;
    private const int DEFAULT_APP_STORAGE_CHANGE = 500;

    public const string CONFIG_COLLECTOR_PERIOD = "collectorsPeriod";
    public const string CONFIG_APP_STORAGE = "appStorageChange";
    public const string CONFIG_LOCATION_THRESHOLD = "locationThreshold";
    public const string CONFIG_MAX_LOCATION = "maxLocationReadingsPerHour";
    public const string CONFIG_UPLOAD_CELLULAR = "uploadCellular";
    public const string CONFIG_UPLOAD_ROAMING = "uploadRoaming";
    public const string CONFIG_PROFILE_NAME = "profileName";

    public AgentConfig(List<ConfigValues> configValues)
    {
        // An absent profile name becomes an empty string rather than null.
        profileName = ConfigUtil.FindConfig(CONFIG_PROFILE_NAME, configValues) ?? "";
        // Numeric entries are parsed through Convert.ChangeType, so "30" gives 30, while a
        // non-numeric value throws and aborts construction.
        collectorsPeriod = ConfigUtil.FindConfig<int>(CONFIG_COLLECTOR_PERIOD, configValues) ?? DEFAULT_COLLECTOR_PERIOD;
        locationThreshold = ConfigUtil.FindConfig<int>(CONFIG_LOCATION_THRESHOLD, configValues) ?? DEFAULT_LOCATION_THRESHOLD;
        maxLocationReadingsPerHour = ConfigUtil.FindConfig<int>(CONFIG_MAX_LOCATION, configValues) ?? DEFAULT_MAX_LOCATION_READING;
        // Upload on cellular and roaming stays off unless an enabled entry holds a value that
        // converts to true.
        uploadCellular = ConfigUtil.FindConfig<bool>(CONFIG_UPLOAD_CELLULAR, configValues) ?? false;
        uploadRoaming = ConfigUtil.FindConfig<bool>(CONFIG_UPLOAD_ROAMING, configValues) ?? false;
        appStorageChange = ConfigUtil.FindConfig<int>(CONFIG_APP_STORAGE, configValues) ?? DEFAULT_APP_STORAGE_CHANGE;
        watchlist = new Watchlist(configValues);
    }

    public string profileName { get; }
    public int collectorsPeriod { get; }
    public int locationThreshold { get; }
    public int maxLocationReadingsPerHour { get; }
    public bool uploadCellular { get; }
    public bool uploadRoaming { get; }
    public int appStorageChange { get; }
    public Watchlist watchlist { get; }
}
