using DataStore;
using DataStore.GlobalSettingsRaws;
using Newtonsoft.Json;
using XSightService.Cookers.Models;

namespace XSightService.Utils;

/// <summary>
/// Typed access to the GlobalSettingsRaws rows under GlobalSettingsKeys. Values are stored as
/// text; a missing or unreadable number reads as 0.
/// </summary>
public static class DbUtil
{
    /// <summary>
    /// Each call opens and disposes its own context, so nothing is cached and every read goes to
    /// the database.
    /// </summary>
    private static string? Get(string key, string? defaultValue = null)
    {
        using var db = new XSightDbContext();
        return db.GlobalSettingsRaws.Get(key, defaultValue);
    }

    private static void Put(string key, string value)
    {
        using var db = new XSightDbContext();
        db.GlobalSettingsRaws.Put(key, value);
    }

    private static long GetLong(string key)
    {
        // A missing key gives null, which TryParse rejects. A stored "0", an absent key and text
        // such as "abc" all read as 0.
        return long.TryParse(Get(key), out var value) ? value : 0L;
    }

    public static long GetCollectorLastRun() => GetLong(GlobalSettingsKeys.COLLECTOR_LAST_RUN);

    public static void SetCollectorLastRun(long time) => Put(GlobalSettingsKeys.COLLECTOR_LAST_RUN, time.ToString());

    public static long GetCookerLastRun() => GetLong(GlobalSettingsKeys.COOKER_LAST_RUN);

    public static void SetCookerLastRun(long time) => Put(GlobalSettingsKeys.COOKER_LAST_RUN, time.ToString());

    public static string GetCookStatus() => Get(GlobalSettingsKeys.PREF_COOK_STATUS, "") ?? "";

    public static void SetCookStatus(string status) => Put(GlobalSettingsKeys.PREF_COOK_STATUS, status);

    /// <summary>
    /// An absent or unparsable value reads as true, so an empty store counts as the first cook.
    /// </summary>
    public static bool IsFirstCook() => !bool.TryParse(Get(GlobalSettingsKeys.PREF_FIRST_COOK), out var isFirst) || isFirst;

    public static void SetFirstCook(bool isFirstCook) => Put(GlobalSettingsKeys.PREF_FIRST_COOK, isFirstCook.ToString());

    public static long GetNextCookerTime() => GetLong(GlobalSettingsKeys.NEXT_COOKER_TIME);

    public static void SetNextCookerTime(long time) => Put(GlobalSettingsKeys.NEXT_COOKER_TIME, time.ToString());

    public static long GetLastUploadTime() => GetLong(GlobalSettingsKeys.COOKER_LAST_UPLOAD_TIME);

    /// <summary>
    /// Stamps the current time here instead of taking it from the caller.
    /// </summary>
    public static void SetLastUploadTime() => Put(GlobalSettingsKeys.COOKER_LAST_UPLOAD_TIME, Util.GetCurrentTimeMillis.ToString());

    public static void SetLastCookSize(int bytes) => Put(GlobalSettingsKeys.COOKER_LAST_UPLOAD_SIZE, bytes.ToString());

    /// <summary>
    /// defaultValue is handed to the store and applied again if the store still returns null.
    /// </summary>
    public static string GetLastCarrier(string defaultValue) => Get(GlobalSettingsKeys.LAST_CARRIER, defaultValue) ?? defaultValue;

    public static string GetServerAddress() => Get(GlobalSettingsKeys.LAST_MC_SERVER_ADDRESS, "") ?? "";

    public static void SetServerAddress(string addresses) => Put(GlobalSettingsKeys.LAST_MC_SERVER_ADDRESS, addresses);

    public static string GetConnectedXasServer(string defaultValue) => Get(GlobalSettingsKeys.CONNECTED_XAS_SERVER, defaultValue) ?? defaultValue;

    public static void SetConnectedXasServer(string hostPort) => Put(GlobalSettingsKeys.CONNECTED_XAS_SERVER, hostPort);

    public static void SetControllerStartTime() => Put(GlobalSettingsKeys.CONTROLLER_START_TIME, Util.GetCurrentTimeMillis.ToString());

    public static string? GetAgentStatus() => Get(GlobalSettingsKeys.AGENT_STATUS);

    public static void SetAgentStatus(int status) => Put(GlobalSettingsKeys.AGENT_STATUS, status.ToString());

    /// <summary>
    /// True until SetFirstWatchlistCheck has run once.
    /// </summary>
    public static bool IsFirstWatchlistCheck() => !bool.TryParse(Get(GlobalSettingsKeys.PREF_FIRST_WATCHLIST), out var isFirst) || isFirst;

    public static void SetFirstWatchlistCheck() => Put(GlobalSettingsKeys.PREF_FIRST_WATCHLIST, false.ToString());

    /// <summary>
    /// A stored value beyond int range is cut by the cast; 4294967297 reads as 1.
    /// </summary>
    public static int GetLastWatchlistNotice() => (int)GetLong(GlobalSettingsKeys.PREF_LAST_WATCHLIST_NOTICE);

    public static void SetLastWatchlistNotice(int flags) => Put(GlobalSettingsKeys.PREF_LAST_WATCHLIST_NOTICE, flags.ToString());

    /// <summary>
    /// The last cooked location and signal, stored as JSON; null before the first cook.
    /// </summary>
    public static LocationSignalData? GetSigLoc()
    {
        var json = Get(GlobalSettingsKeys.LAST_LOCATION_DATA);
        // An empty value counts as absent; malformed JSON makes DeserializeObject throw.
        return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<LocationSignalData>(json);
    }

    public static void SetSigLoc(LocationSignalData sig) => Put(GlobalSettingsKeys.LAST_LOCATION_DATA, JsonConvert.SerializeObject(sig));

    /// <summary>
    /// Null while no SmartInfoMsg config has been stored.
    /// </summary>
    public static string? GetSocketConfig() => Get(GlobalSettingsKeys.EXTRA_SOCKET_CONFIG);

    public static void SetSocketConfig(string json) => Put(GlobalSettingsKeys.EXTRA_SOCKET_CONFIG, json);

    public static string GetBatteryId() => Get(GlobalSettingsKeys.BATTERY_ID, "") ?? "";

    /// <summary>
    /// Null is stored as empty, which GetBatteryId cannot tell apart from an id that was never set.
    /// </summary>
    public static void SetBatteryId(string? batteryId) => Put(GlobalSettingsKeys.BATTERY_ID, batteryId ?? "");
}
