/*
 * Holds one location fix: its coordinates, accuracy and provider, along with the fix time, a
 * start/end window and the time it was collected. Both a full constructor and an empty one are
 * available.
 */
using DataStore.Interfaces;

namespace DataStore.CollectorRaws
{
    public class LocationRaw : ITableRaw, ICollectorRaw
    {
        public int Id { get; set; }
        public long time { get; set; }
        public long locationTime { get; set; }
        public long startTime { get; set; }
        public long endTime { get; set; }
        /// <summary>
        /// Defaults to an empty string so the parameterless constructor never leaves provider null.
        /// The full constructor overwrites this default with whatever is passed.
        /// </summary>
        public string provider { get; set; } = string.Empty;
        public double lat { get; set; }
        public double lon { get; set; }
        public float accuracy { get; set; }

        /// <summary>
        /// The collectionTime argument becomes time, which ICollectorRaw exposes. locationTime
        /// keeps the fix's own timestamp separately.
        /// </summary>
        public LocationRaw(long collectionTime, long locationTime, long startTime, long endTime, string provider, double lat, double lon, float accuracy)
        {
            this.time = collectionTime;
            this.locationTime = locationTime;
            this.startTime = startTime;
            this.endTime = endTime;
            this.provider = provider;
            this.lat = lat;
            this.lon = lon;
            this.accuracy = accuracy;
        }

        /// <summary>
        /// Leaves every number at 0 and provider empty, for code that fills the properties
        /// afterwards.
        /// </summary>
        public LocationRaw()
        {
        }
    }
}
