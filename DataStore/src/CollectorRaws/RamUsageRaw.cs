/*
 * Holds one RAM reading at a collection time, with total and free memory as longs. Id is left at
 * 0.
 */
using DataStore.Interfaces;

namespace DataStore.CollectorRaws
{
    public class RamUsageRaw : ITableRaw, ICollectorRaw
    {
        public int Id { get; set; }
        public long time { get; set; }
        public long total { get; set; }
        public long free { get; set; }

        public RamUsageRaw(long time, long total, long free)
        {
            this.time = time;
            this.total = total;
            this.free = free;
        }
    }
}
