/*
 * Holds one per-app network usage sample as a table row. Through its interfaces, generic code can
 * read its Id, its collection time and its appId. The constructor copies every argument into the
 * matching property and leaves Id at its default of 0.
 */
using DataStore.Enums;
using DataStore.Interfaces;

namespace DataStore.CollectorRaws
{
    public class AppDataUsageRaw : ITableRaw, ICollectorRaw, IAppDataRaw
    {
        public int Id { get; set; }
        public long time { get; set; }
        /// <summary>
        /// Typed as the NetworkType enum here, while DeviceDataUsageRaw keeps the same field as a
        /// plain int.
        /// </summary>
        public NetworkType networkType { get; set; }
        /// <summary>
        /// Init-only, so appId can be set only by the constructor or an object initializer, and the
        /// value IAppDataRaw exposes stays fixed after creation.
        /// </summary>
        public string appId { get; init; }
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
        /// Arguments map one-to-one onto properties, so callers must keep this positional order.
        /// </summary>
        public AppDataUsageRaw(long time, NetworkType networkType, string appId, long startTime, long endTime, long download, long upload, int isRoaming, int state, int defaultNetworkStatus, int metered, int tag)
        {
            this.time = time;
            this.networkType = networkType;
            this.appId = appId;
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
