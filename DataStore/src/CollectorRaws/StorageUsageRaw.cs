/*
 * Holds internal and external storage totals and free space at a collection time. The constructor
 * stores the values as given and does not relate free to total.
 */
using DataStore.Interfaces;

namespace DataStore.CollectorRaws
{
    public class StorageUsageRaw : ITableRaw, ICollectorRaw
    {
        public int Id { get; set; }
        public long time { get; set; }
        public long internalTotal { get; set; }
        public long internalFree { get; set; }
        public long externalTotal { get; set; }
        public long externalFree { get; set; }

        public StorageUsageRaw(long time, long internalTotal, long internalFree, long externalTotal, long externalFree)
        {
            this.time = time;
            this.internalTotal = internalTotal;
            this.internalFree = internalFree;
            this.externalTotal = externalTotal;
            this.externalFree = externalFree;
        }
    }
}
