/*
 * Holds one signal snapshot for Wi-Fi and cellular links. It has only a parameterless constructor,
 * so callers set each property after creating it.
 */
using DataStore.Interfaces;

namespace DataStore.CollectorRaws
{
    public class SignalStrengthRaw : ITableRaw, ICollectorRaw
    {
        public int Id { get; set; }
        public long time { get; set; }

        // Network wise
        public int wifiSignalBar { get; set; }
        public string ssid { get; set; } = string.Empty;
        public int cellularSignalBar { get; set; }
        public string cellularCarrier { get; set; } = string.Empty;
        public string cellularNetworkSpeed { get; set; } = string.Empty;
        public int cellularIsRoaming { get; set; }
        public string bssid { get; set; } = string.Empty;

        /// <summary>
        /// Leaves both signal bars and cellularIsRoaming at 0, and every string at its empty
        /// default.
        /// </summary>
        public SignalStrengthRaw()
        {

        }
    }
}
