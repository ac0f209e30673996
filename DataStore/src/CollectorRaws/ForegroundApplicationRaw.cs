/*
 * Records which app was in the foreground at a collection time.
 */
using DataStore.Interfaces;

namespace DataStore.CollectorRaws
{
    public class ForegroundApplicationRaw : ITableRaw, ICollectorRaw
    {
        public int Id { get; set; }
        public long time { get; set; }
        /// <summary>
        /// Has a normal setter, unlike the init-only appId on the app rows.
        /// </summary>
        public string appId { get; set; }

        public ForegroundApplicationRaw(long time, string appId)
        {
            this.time = time;
            this.appId = appId;
        }
    }
}
