// Stand-in for the Windows host API (WinRT Windows.Networking.Connectivity and
// Windows.Devices.WiFi): connection profiles and Wi-Fi networks, read from the "network" member
// of the device file.
using Newtonsoft.Json.Linq;
using Stubs;

namespace Windows.Networking.Connectivity
{
    public delegate void NetworkStatusChangedEventHandler(object sender);

    public enum NetworkConnectivityLevel
    {
        None = 0,
        LocalAccess = 1,
        ConstrainedInternetAccess = 2,
        InternetAccess = 3
    }

    public enum NetworkCostType
    {
        Unknown = 0,
        Unrestricted = 1,
        Fixed = 2,
        Variable = 3
    }

    public enum TriStates
    {
        DoNotCare = 0,
        No = 1,
        Yes = 2
    }

    public struct NetworkUsageStates
    {
        public TriStates Roaming;
        public TriStates Shared;
    }

    /// <summary>
    /// This stub lists only the GSM-family classes, while the WinRT enum also has the CDMA ones, so
    /// those names fail to parse here and read as None.
    /// </summary>
    [Flags]
    public enum WwanDataClass : uint
    {
        None = 0,
        Gprs = 1,
        Edge = 2,
        Umts = 4,
        Hsdpa = 8,
        Hsupa = 16,
        LteAdvanced = 32,
        Custom = 2147483648
    }

    /// <summary>
    /// "network.profiles" lists the profiles: profileName, type ("wlan", "wwan" or "ethernet"),
    /// connected, connectivity, signalBars, roaming, costType, appUsage, and for Wi-Fi the ssid, for
    /// cellular the dataClass and rssi. NetworkStatusChanged is raised when "network" changes.
    /// </summary>
    public static class NetworkInformation
    {
        private const string SECTION = "network";
        private static NetworkStatusChangedEventHandler? networkStatusChanged;

        public static event NetworkStatusChangedEventHandler NetworkStatusChanged
        {
            add
            {
                if (networkStatusChanged == null)
                {
                    DeviceFile.Changed += OnDeviceFileChanged;
                }
                networkStatusChanged += value;
            }
            remove
            {
                networkStatusChanged -= value;
                if (networkStatusChanged == null)
                {
                    DeviceFile.Changed -= OnDeviceFileChanged;
                }
            }
        }

        public static Task<IReadOnlyList<ConnectionProfile>> FindConnectionProfilesAsync(ConnectionProfileFilter filter)
        {
            IReadOnlyList<ConnectionProfile> profiles = GetProfiles()
                .Where(it => !filter.IsConnected || it.IsConnected)
                .ToList();
            return Task.FromResult(profiles);
        }

        public static IReadOnlyList<ConnectionProfile> GetConnectionProfiles() => GetProfiles().ToList();

        /// <summary>
        /// The first connected profile, in the file's order of preference, that reaches the
        /// internet; null when none does.
        /// </summary>
        public static ConnectionProfile? GetInternetConnectionProfile() =>
            GetProfiles().FirstOrDefault(it => it.IsConnected && it.GetNetworkConnectivityLevel() == NetworkConnectivityLevel.InternetAccess);

        private static IEnumerable<ConnectionProfile> GetProfiles() =>
            (DeviceFile.Section(SECTION)?["profiles"] as JArray ?? new JArray())
                .OfType<JObject>()
                .Select(it => new ConnectionProfile(it));

        private static void OnDeviceFileChanged(JObject before, JObject after)
        {
            if (DeviceFile.SectionChanged(before, after, SECTION))
            {
                networkStatusChanged?.Invoke(new object());
            }
        }
    }

    /// <summary>
    /// Only IsConnected is honoured in this stub; the WinRT filter also selects by connection type,
    /// roaming, cost and more.
    /// </summary>
    public sealed class ConnectionProfileFilter
    {
        public bool IsConnected { get; set; }
    }

    public sealed class ConnectionProfile
    {
        private readonly JObject profile;

        internal ConnectionProfile(JObject profile)
        {
            this.profile = profile;
        }

        internal bool IsConnected => (bool?)profile["connected"] ?? false;

        internal string Type => (string?)profile["type"] ?? "";

        public string ProfileName => (string?)profile["profileName"] ?? "";

        public bool IsWlanConnectionProfile => Type.Equals("wlan", StringComparison.OrdinalIgnoreCase);

        public bool IsWwanConnectionProfile => Type.Equals("wwan", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Null while the profile is not connected or has no radio.
        /// </summary>
        public byte? GetSignalBars() =>
            IsConnected && (IsWlanConnectionProfile || IsWwanConnectionProfile)
                ? (byte?)Math.Clamp((int?)profile["signalBars"] ?? 0, 0, 5)
                : null;

        public ConnectionCost GetConnectionCost() => new ConnectionCost((bool?)profile["roaming"] ?? false,
            Enum.TryParse((string?)profile["costType"], true, out NetworkCostType costType) ? costType : NetworkCostType.Unrestricted);

        /// <summary>
        /// A connected profile without "connectivity" reaches the internet; a disconnected one has
        /// none.
        /// </summary>
        public NetworkConnectivityLevel GetNetworkConnectivityLevel() =>
            !IsConnected ? NetworkConnectivityLevel.None
                : Enum.TryParse((string?)profile["connectivity"], true, out NetworkConnectivityLevel level) ? level : NetworkConnectivityLevel.InternetAccess;

        public WlanConnectionProfileDetails? WlanConnectionProfileDetails =>
            IsWlanConnectionProfile ? new WlanConnectionProfileDetails(IsConnected ? (string?)profile["ssid"] ?? "" : "") : null;

        public WwanConnectionProfileDetails? WwanConnectionProfileDetails =>
            IsWwanConnectionProfile
                ? new WwanConnectionProfileDetails(IsConnected && Enum.TryParse((string?)profile["dataClass"], true, out WwanDataClass dataClass)
                    ? dataClass
                    : WwanDataClass.None)
                : null;

        /// <summary>
        /// "appUsage" gives each app's traffic as bytesReceivedPerHour and bytesSentPerHour, with
        /// roaming; the usage of a window is that rate over the window's length.
        /// </summary>
        public Task<IReadOnlyList<AttributedNetworkUsage>> GetAttributedNetworkUsageAsync(DateTimeOffset startTime, DateTimeOffset endTime, NetworkUsageStates states)
        {
            // This stub scales a fixed hourly rate by the window's length, while WinRT reports
            // usage the system measured. With 1000 bytes per hour, a 90-minute window gives 1500.
            var hours = Math.Max((endTime - startTime).TotalHours, 0);
            IReadOnlyList<AttributedNetworkUsage> usages = (profile["appUsage"] as JArray ?? new JArray())
                .OfType<JObject>()
                .Where(it => states.Roaming == TriStates.DoNotCare || ((bool?)it["roaming"] ?? false) == (states.Roaming == TriStates.Yes))
                .Select(it => new AttributedNetworkUsage((string?)it["attributionId"] ?? "",
                    (ulong)Math.Round(((double?)it["bytesReceivedPerHour"] ?? 0) * hours),
                    (ulong)Math.Round(((double?)it["bytesSentPerHour"] ?? 0) * hours)))
                .ToList();
            return Task.FromResult(usages);
        }
    }

    public sealed class ConnectionCost
    {
        internal ConnectionCost(bool roaming, NetworkCostType networkCostType)
        {
            Roaming = roaming;
            NetworkCostType = networkCostType;
        }

        public bool Roaming { get; }

        public NetworkCostType NetworkCostType { get; }
    }

    public sealed class WlanConnectionProfileDetails
    {
        private readonly string connectedSsid;

        internal WlanConnectionProfileDetails(string connectedSsid)
        {
            this.connectedSsid = connectedSsid;
        }

        public string GetConnectedSsid() => connectedSsid;
    }

    public sealed class WwanConnectionProfileDetails
    {
        private readonly WwanDataClass currentDataClass;

        internal WwanConnectionProfileDetails(WwanDataClass currentDataClass)
        {
            this.currentDataClass = currentDataClass;
        }

        public WwanDataClass GetCurrentDataClass() => currentDataClass;
    }

    public sealed class AttributedNetworkUsage
    {
        internal AttributedNetworkUsage(string attributionId, ulong bytesReceived, ulong bytesSent)
        {
            AttributionId = attributionId;
            BytesReceived = bytesReceived;
            BytesSent = bytesSent;
        }

        public string AttributionId { get; }

        public ulong BytesReceived { get; }

        public ulong BytesSent { get; }
    }
}

namespace Windows.Devices.WiFi
{
    /// <summary>
    /// The device has one Wi-Fi adapter when the device file lists "network.wifiNetworks"; its
    /// last scan saw those networks.
    /// </summary>
    public sealed class WiFiAdapter
    {
        private WiFiAdapter(WiFiNetworkReport networkReport)
        {
            NetworkReport = networkReport;
        }

        public WiFiNetworkReport NetworkReport { get; }

        public static Task<IReadOnlyList<WiFiAdapter>> FindAllAdaptersAsync()
        {
            var networks = DeviceFile.Section("network")?["wifiNetworks"] as JArray;
            IReadOnlyList<WiFiAdapter> adapters = networks == null
                ? new List<WiFiAdapter>()
                : new List<WiFiAdapter>
                {
                    new WiFiAdapter(new WiFiNetworkReport(networks.OfType<JObject>().Select(it => new WiFiAvailableNetwork(it)).ToList()))
                };
            return Task.FromResult(adapters);
        }
    }

    public sealed class WiFiNetworkReport
    {
        internal WiFiNetworkReport(IReadOnlyList<WiFiAvailableNetwork> availableNetworks)
        {
            AvailableNetworks = availableNetworks;
        }

        public IReadOnlyList<WiFiAvailableNetwork> AvailableNetworks { get; }
    }

    /// <summary>
    /// One of the Wi-Fi networks in range, from "network.wifiNetworks" (ssid, bssid, rssi in dBm).
    /// </summary>
    public sealed class WiFiAvailableNetwork
    {
        internal WiFiAvailableNetwork(JObject network)
        {
            Ssid = (string?)network["ssid"] ?? "";
            Bssid = (string?)network["bssid"] ?? "";
            NetworkRssiInDecibelMilliwatts = (double?)network["rssi"] ?? -100;
        }

        public string Ssid { get; }

        public string Bssid { get; }

        public double NetworkRssiInDecibelMilliwatts { get; }
    }
}
