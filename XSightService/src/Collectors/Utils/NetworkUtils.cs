using Windows.Devices.WiFi;
using Windows.Networking.Connectivity;

namespace XSightService.Collectors.Utils;

/// <summary>
/// Reads connection profiles and Wi-Fi networks through WinRT. The blocking helpers wait on the
/// async calls, so they must not run on a UI thread.
/// </summary>
public static class NetworkUtils
{
    private static readonly ConnectionProfileFilter CONNECTED_FILTER = new() { IsConnected = true };

    public static bool HasInternet(ConnectionProfile profile)
    {
        return profile.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess;
    }

    /// <summary>
    /// Empty when the profile carries no WLAN details.
    /// </summary>
    public static string GetSsidOfwLan(ConnectionProfile wlanProfile)
    {
        return wlanProfile.WlanConnectionProfileDetails?.GetConnectedSsid() ?? "";
    }

    /// <summary>
    /// The network of that SSID in the adapters' last scan; when several access points share the
    /// SSID, the strongest one. Null when no adapter sees it.
    /// </summary>
    public static WiFiAvailableNetwork? GetConnectedWifiNetwork(string ssid)
    {
        if (string.IsNullOrEmpty(ssid)) return null;
        var adapters = WiFiAdapter.FindAllAdaptersAsync().GetAwaiter().GetResult();
        return adapters
            .SelectMany(adapter => adapter.NetworkReport.AvailableNetworks)
            .Where(network => network.Ssid == ssid)
            .OrderByDescending(network => network.NetworkRssiInDecibelMilliwatts)
            .FirstOrDefault();
    }

    /// <summary>
    /// The data class (GPRS, UMTS, LTE, …) the WWAN connection currently uses; None without WWAN
    /// details.
    /// </summary>
    public static WwanDataClass GetWwanNetworkType(ConnectionProfile wwanProfile)
    {
        return wwanProfile.WwanConnectionProfileDetails?.GetCurrentDataClass() ?? WwanDataClass.None;
    }

    public static async Task<IReadOnlyList<ConnectionProfile>> GetConnectedConnProfiles()
    {
        return await NetworkInformation.FindConnectionProfilesAsync(CONNECTED_FILTER);
    }
}
