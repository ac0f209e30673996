using DataStore;
using DataStore.CollectorRaws;
using DataStore.Enums;
using DataStore.Utils;
using Windows.Networking.Connectivity;
using XSightService.Utils;

namespace XSightService.Collectors;

/// <summary>
/// Writes the bytes each app sent and received in the collection window, per connection profile
/// and roaming state, as the system attributes them.
/// </summary>
public class AppDataUsageCollector : BaseCollector
{
    /// <summary>
    /// NAME identifies this collector. TAG only labels its log lines.
    /// </summary>
    private const string TAG = nameof(AppDataUsageCollector);
    public const string NAME = "app_data_usage_collector";

    public override string GetName()
    {
        return NAME;
    }

    public override void Start()
    {
        Log.D(TAG, "Start");
    }

    public override void Collect(TimePeriod period)
    {
        var startTime = DateTimeOffset.FromUnixTimeMilliseconds(period.startTime);
        var endTime = DateTimeOffset.FromUnixTimeMilliseconds(period.endTime);
        // This is null when there is no internet profile, and then no row is marked as the default
        // network.
        var internetProfileName = NetworkInformation.GetInternetConnectionProfile()?.ProfileName;
        var raws = new List<AppDataUsageRaw>();

        foreach (var profile in NetworkInformation.GetConnectionProfiles())
        {
            try
            {
                // The profile's rows are added only after both roaming queries succeed, so a
                // failure never leaves half a profile.
                raws.AddRange(GetUsage(profile, period, startTime, endTime, internetProfileName));
            }
            catch (Exception e)
            {
                // One unreadable profile does not end the collection.
                Log.E(TAG, $"usage of {profile.ProfileName}: {e.Message}");
            }
        }

        Log.D(TAG, $"{raws.Count} app usage records");
        // An empty window opens no database context.
        if (raws.Count == 0) return;
        using var db = new XSightDbContext();
        db.AppDataUsageRaws.Insert(raws);
    }

    private static List<AppDataUsageRaw> GetUsage(ConnectionProfile profile, TimePeriod period,
        DateTimeOffset startTime, DateTimeOffset endTime, string? internetProfileName)
    {
        var raws = new List<AppDataUsageRaw>();
        var networkType = GetNetworkType(profile);
        // Any cost type other than Unrestricted, including Unknown, counts as metered.
        var metered = profile.GetConnectionCost().NetworkCostType != NetworkCostType.Unrestricted ? 1 : 0;
        var isDefault = profile.ProfileName == internetProfileName ? 1 : 0;
        // Asked once per roaming state, so each row knows whether its bytes were roaming.
        foreach (var isRoaming in new[] { false, true })
        {
            var states = new NetworkUsageStates
            {
                Roaming = isRoaming ? TriStates.Yes : TriStates.No,
                Shared = TriStates.DoNotCare
            };
            // This blocks the calling thread until the system returns the usage.
            var usages = profile.GetAttributedNetworkUsageAsync(startTime, endTime, states).GetAwaiter().GetResult();
            // The system reports no app state or tag, so both stay 0.
            raws.AddRange(usages
                .Where(usage => !string.IsNullOrEmpty(usage.AttributionId) && usage.BytesReceived + usage.BytesSent > 0)
                .Select(usage => new AppDataUsageRaw(period.endTime, networkType,
                    usage.AttributionId.ToLower(), period.startTime, period.endTime,
                    (long)usage.BytesReceived, (long)usage.BytesSent, isRoaming ? 1 : 0, 0, isDefault,
                    metered, 0)));
        }
        return raws;
    }

    private static NetworkType GetNetworkType(ConnectionProfile profile)
    {
        if (profile.IsWlanConnectionProfile) return NetworkType.WIFI;
        if (profile.IsWwanConnectionProfile) return NetworkType.MOBILE;
        // Any profile that is neither WLAN nor WWAN is recorded as ETHERNET.
        return NetworkType.ETHERNET;
    }

    public override void Clear(TimePeriod period)
    {
        using var db = new XSightDbContext();
        db.AppDataUsageRaws.DeleteByTime(period.startTime, period.endTime);
    }

    public override void Stop()
    {
        Log.D(TAG, "Stop");
    }
}
