using DataStore;
using XSightService.Cookers.Models;
using XSightService.Utils;
using DataStore.CollectorRaws;

namespace XSightService.Cookers.Storage {
    public class FreeStorageSubCooker : ISubCooker<long> {
        public const string NAME = "free_storage";
        private readonly TimePeriod timePeriod;

        public FreeStorageSubCooker(TimePeriod timePeriod) {
            this.timePeriod = timePeriod;
        }

        /// <summary>
        /// Uses the latest reading up to the period end, which may fall before the period starts.
        /// Returns 0 when there is no reading.
        /// </summary>
        public long GetAggregate() {
            using var db = new XSightDbContext();
            var storageUsageRaw = db.StorageUsageRaws.GetRawBeforeOrAt(timePeriod.endTime);
            return storageUsageRaw?.internalFree ?? 0;
        }
    }
}
