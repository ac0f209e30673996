/*
 * Takes one reading of Wi-Fi and cellular signal state from a set of Windows connection profiles
 * at construction and fills a SignalStrengthRaw stamped with the current time. A WLAN profile adds
 * SSID, BSSID and signal bars, but only when the profile has internet and a connected network is
 * found for its SSID. A WWAN profile adds carrier, signal bars, a roaming flag and network type.
 * hasData tells whether any profile added values.
 */
using System.Collections.Generic;
using Windows.Networking.Connectivity;
using DataStore.CollectorRaws;
using DataStore.Utils;
using XSightService.Collectors.Utils;
using static XSightService.Utils.Util;

namespace XSightService.Model
{
    class SignalStrengthData
    {
        private const string TAG = "SignalStrengthData";
        private readonly IEnumerable<ConnectionProfile> profiles;
        private readonly SignalStrengthRaw signalStrengthRaw = new SignalStrengthRaw();
        private readonly bool writeLogs;

        internal bool hasData { get; private set; }

        public SignalStrengthData(IEnumerable<ConnectionProfile> profiles, bool writeLogs = true)
        {
            this.profiles = profiles;
            this.writeLogs = writeLogs;
            InitSignalStrengthRaw();
        }

        private void InitSignalStrengthRaw()
        {
            signalStrengthRaw.time = GetCurrentTimeMillis;
            // When several profiles of one kind qualify, the later one overwrites the values of
            // the earlier one.
            foreach (var profile in profiles)
            {
                if (profile.IsWlanConnectionProfile)
                {
                    UpdateWithWLanProfile(profile);
                }
                else if (profile.IsWwanConnectionProfile)
                {
                    UpdateWithWWanProfile(profile);
                }
            }
        }

        private void UpdateWithWLanProfile(ConnectionProfile wLanConnectionProfile)
        {
            if (!NetworkUtils.HasInternet(wLanConnectionProfile))
            {
                return;
            }

            string ssid = NetworkUtils.GetSsidOfwLan(wLanConnectionProfile);
            var wlanNetwork = NetworkUtils.GetConnectedWifiNetwork(ssid);
            if (wlanNetwork == null)
            {
                return;
            }

            signalStrengthRaw.ssid = ssid;
            // GetSignalBars gives null when the bar count is unknown, and that is stored as 0.
            signalStrengthRaw.wifiSignalBar = wLanConnectionProfile.GetSignalBars().GetValueOrDefault();
            signalStrengthRaw.bssid = wlanNetwork.Bssid;
            hasData = true;
            if (writeLogs)
            {
                Log.D(TAG, "ssid " + signalStrengthRaw.ssid);
                Log.D(TAG, $"connected bssid {signalStrengthRaw.bssid} connected rssi {wlanNetwork.NetworkRssiInDecibelMilliwatts}");
            }
        }

        private void UpdateWithWWanProfile(ConnectionProfile wWanConnectionProfile)
        {
            signalStrengthRaw.cellularCarrier = GetCellCarrierName();
            signalStrengthRaw.cellularSignalBar = wWanConnectionProfile.GetSignalBars().GetValueOrDefault();

            var isRoaming = wWanConnectionProfile.GetConnectionCost().Roaming;

            // Roaming is stored as 1 or 0 rather than as a bool.
            signalStrengthRaw.cellularIsRoaming = isRoaming ? 1 : 0;

            // The network type is stored as the enum's numeric value written as text.
            signalStrengthRaw.cellularNetworkSpeed = ((int)NetworkUtils.GetWwanNetworkType(wWanConnectionProfile)).ToString();
            hasData = true;

            if (writeLogs)
            {
                Log.D(TAG, "operator name " + signalStrengthRaw.cellularCarrier);
            }
        }

        /// <summary>
        /// Returns the same instance every time, not a copy, so a caller's changes are seen by
        /// later callers.
        /// </summary>
        public SignalStrengthRaw GetSignalStrengthRaw()
        {
            return signalStrengthRaw;
        }


    }
}
