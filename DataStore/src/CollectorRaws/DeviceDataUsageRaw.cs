/*
 * Holds one device-wide network usage sample over the window from startTime to endTime, with
 * download and upload totals. Its fields match AppDataUsageRaw except that it has no appId and
 * keeps networkType as an int.
 */
using DataStore.Enums;
using DataStore.Interfaces;

namespace DataStore.CollectorRaws
{
    public class DeviceDataUsageRaw : ITableRaw, ICollectorRaw
    {
        public int Id { get; set; }
        public long time { get; set; }
        /// <summary>
        /// As an int, it pairs with NetworkType only through the enum's implicit numbering: 0 is
        /// MOBILE, 1 is WIFI, 2 is ETHERNET, 3 is Cellular and 4 is Wireless.
        /// </summary>
        public int networkType { get; set; }
        public long startTime { get; set; }
        public long endTime { get; set; }
        public long download { get; set; }
        public long upload { get; set; }
        public int isRoaming { get; set; }
        public int state { get; set; }
        public int defaultNetworkStatus { get; set; }
        public int metered { get; set; }
        public int tag { get; set; }

        /// <summary>
        /// Assigns each argument in positional order. Id stays at 0.
        /// </summary>
        public DeviceDataUsageRaw(long time, int networkType, long startTime, long endTime, long download, long upload, int isRoaming, int state, int defaultNetworkStatus, int metered, int tag)
        {
            this.time = time;
            this.networkType = networkType;
            this.startTime = startTime;
            this.endTime = endTime;
            this.download = download;
            this.upload = upload;
            this.isRoaming = isRoaming;
            this.state = state;
            this.defaultNetworkStatus = defaultNetworkStatus;
            this.metered = metered;
            this.tag = tag;
        }
    }
}
