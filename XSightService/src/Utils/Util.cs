using System.Globalization;
using DataStore.Constants;
using Windows.Devices.Power;
using Windows.Networking.Connectivity;
using XSightService.Configuration;
using XSightService.Collectors.Utils;
using XSightService.Configuration.Managers;

namespace XSightService.Utils;

/// <summary>
/// Times are epoch milliseconds. The int helpers are extensions (15.GetMillisFromMin()), and
/// GetMillisFromMin(long) serves the bare calls made through using static.
/// </summary>
public static class Util
{
    private const string DATE_FORMAT = "dd-MM-yyyy HH:mm:ss";
    private const string TIME_FORMAT = @"hh\:mm\:ss";

    public static long GetCurrentTimeMillis => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public static long GetMillisFromSec(this int seconds) => seconds * 1000L;

    public static long GetMillisFromMin(this int minutes) => GetMillisFromMin((long)minutes);

    public static long GetMillisFromMin(long minutes) => minutes * 60 * 1000L;

    public static long GetMillisFromHour(int hours) => GetMillisFromMin(hours * 60L);

    public static long GetMillisFromDays(this int days) => GetMillisFromHour(days * 24);

    public static long GetSecondsFromMillis(long millis) => millis / 1000L;

    /// <summary>
    /// The last multiple of the period (counted from the epoch) at or before now, e.g. 10:00 for
    /// a 60 min period at 10:25 UTC. A period of 0 or less gives now.
    /// </summary>
    public static long GetPassedWholeTime(long periodMillis)
    {
        var now = GetCurrentTimeMillis;
        return periodMillis > 0 ? now - now % periodMillis : now;
    }

    public static long GetNextWholeTime(long periodMillis)
    {
        return GetPassedWholeTime(periodMillis) + Math.Max(periodMillis, 0);
    }

    public static long GetDelayToNextWholeTime(long periodMillis)
    {
        return GetNextWholeTime(periodMillis) - GetCurrentTimeMillis;
    }

    public static DateTime GetLocalDateTime(long millis)
    {
        return DateTimeOffset.FromUnixTimeMilliseconds(millis).LocalDateTime;
    }

    /// <summary>
    /// Local time as DATE_FORMAT; 0 (never happened) gives an empty string.
    /// </summary>
    public static string GetFormattedDateString(long millis)
    {
        return millis > 0 ? GetLocalDateTime(millis).ToString(DATE_FORMAT, CultureInfo.InvariantCulture) : "";
    }

    /// <summary>
    /// Reads back what GetFormattedDateString wrote; text that does not parse gives 0.
    /// </summary>
    public static long GetMillisFromFormattedDate(string text)
    {
        if (!DateTime.TryParseExact(text.Trim(), DATE_FORMAT, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal, out var date))
            return 0L;
        return new DateTimeOffset(date).ToUnixTimeMilliseconds();
    }

    /// <summary>
    /// A duration as hh:mm:ss, e.g. 5,400,000 gives 01:30:00.
    /// </summary>
    public static string GetFormattedTime(long millis)
    {
        return TimeSpan.FromMilliseconds(millis).ToString(TIME_FORMAT, CultureInfo.InvariantCulture);
    }

    public static string GetLastUploadString()
    {
        return GetFormattedDateString(DbUtil.GetLastUploadTime());
    }

    /// <summary>
    /// The time the next cook is scheduled for; empty before one is scheduled.
    /// </summary>
    public static string GetNextUploadString()
    {
        return GetFormattedDateString(DbUtil.GetNextCookerTime());
    }

    /// <summary>
    /// The networks uploads may use, as the app names them: "Roaming", "Cellular" or "WiFi".
    /// </summary>
    public static string GetDeliverySource()
    {
        var agentConfig = ConfigManagerFactory.GetInstance<AgentConfigManager>("prof")?.config;
        if (agentConfig == null) return "";
        if (agentConfig.uploadRoaming) return "Roaming";
        return agentConfig.uploadCellular ? "Cellular" : "WiFi";
    }

    /// <summary>
    /// Version a.b.c gives a * 10000 + b * 100 + c, e.g. 1.2.3 gives 10203.
    /// </summary>
    public static int GetXSightVersionCode()
    {
        var version = GetXSightVersion();
        return version.Major * 10000 + version.Minor * 100 + Math.Max(version.Build, 0);
    }

    public static string GetXSightVersionString()
    {
        return GetXSightVersion().ToString(3);
    }

    private static Version GetXSightVersion()
    {
        return typeof(Util).Assembly.GetName().Version ?? new Version(1, 0, 0);
    }

    /// <summary>
    /// Design capacity in mWh, the unit of BatteryRaw.health. Windows reports the batteries
    /// together, so every index reads the aggregate; 0 when there is no battery.
    /// </summary>
    public static int GetBatteryRatedCapacity(int batteryIndex)
    {
        var report = Battery.AggregateBattery.GetReport();
        return report.DesignCapacityInMilliwattHours ?? 0;
    }

    /// <summary>
    /// The operator name of the connected cellular profile; empty without one.
    /// </summary>
    public static string GetCellCarrierName()
    {
        return GetConnectedProfiles().FirstOrDefault(profile => profile.IsWwanConnectionProfile)?.ProfileName ?? "";
    }

    public static ConnectionStatus GetConnectionStatus()
    {
        var profiles = GetConnectedProfiles();
        var isConnected = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() && profiles.Any();
        var isWifi = profiles.Any(profile => profile.IsWlanConnectionProfile);
        var isCellular = profiles.Any(profile => profile.IsWwanConnectionProfile);
        var isRoaming = profiles.Any(profile => profile.IsWwanConnectionProfile && profile.GetConnectionCost().Roaming);
        var isEthernet = profiles.Any(profile => !profile.IsWlanConnectionProfile && !profile.IsWwanConnectionProfile);
        return new ConnectionStatus(isConnected, isWifi, isCellular, isRoaming, isEthernet);
    }

    private static IReadOnlyList<ConnectionProfile> GetConnectedProfiles()
    {
        return NetworkUtils.GetConnectedConnProfiles().GetAwaiter().GetResult();
    }

    /// <summary>
    /// Total size in bytes of the drive that holds ProgramData (the system drive).
    /// </summary>
    public static long GetInternalStorage()
    {
        var root = Path.GetPathRoot(Constant.PATH_PROGRAM_DATA);
        return string.IsNullOrEmpty(root) ? 0L : new DriveInfo(root).TotalSize;
    }

    /// <summary>
    /// "aa:bb:cc:dd:ee:ff" (or with '-') packed into a long, 0xaabbccddeeff; 0 when absent or
    /// malformed.
    /// </summary>
    public static long ParseBssid(string bssid)
    {
        var hex = (bssid ?? "").Replace(":", "").Replace("-", "");
        return long.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value) ? value : 0L;
    }
}
