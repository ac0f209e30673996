using DataStore;
using DataStore.Enums;
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSightService.Cookers.Network {
    /// <summary>
    /// Sums the period's traffic per app, connection type and roaming state. Groups without any
    /// traffic are left out.
    /// </summary>
    public class AppDataUsageSubCooker : ISubCooker<IEnumerable<AppUsageData>> {
        public const string NAME = "app_data_usage";
        private readonly TimePeriod timePeriod;

        public AppDataUsageSubCooker(TimePeriod timePeriod) {
            this.timePeriod = timePeriod;
        }

        public IEnumerable<AppUsageData> GetAggregate() {
            using var db = new XSightDbContext();
            // Grouping compares appId exactly, so ids that differ only in case would form separate
            // groups.
            return db.AppDataUsageRaws.GetByTime(timePeriod.startTime, timePeriod.endTime)
                .GroupBy(raw => (raw.appId, connectionType: GetConnectionType(raw.networkType), roaming: raw.isRoaming == 1))
                .Select(group => new AppUsageData(group.Key.appId, (int)group.Key.connectionType, group.Key.roaming,
                    group.Sum(raw => raw.upload), group.Sum(raw => raw.download)))
                .Where(usage => usage.upload + usage.download > 0)
                .ToList();
        }

        private static ConnectionType GetConnectionType(NetworkType networkType) {
            return networkType switch {
                NetworkType.WIFI => ConnectionType.Wifi,
                NetworkType.MOBILE => ConnectionType.MobileData,
                NetworkType.ETHERNET => ConnectionType.Ethernet,
                _ => ConnectionType.Others
            };
        }
    }
}
