using DataStore;
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSightService.Cookers.Signal {
    /// <summary>
    /// Milliseconds of the period spent roaming. Each signal reading's roaming state holds until the
    /// next reading; the state at the period start comes from the last reading at or before it.
    /// </summary>
    public class RoamingDurationSubCooker : ISubCooker<long> {
        public const string NAME = "roaming_duration";
        private readonly TimePeriod timePeriod;

        public RoamingDurationSubCooker(TimePeriod timePeriod) {
            this.timePeriod = timePeriod;
        }

        public long GetAggregate() {
            using var db = new XSightDbContext();
            var prevRaw = db.SignalStrengthRaws.GetRawBeforeOrAt(timePeriod.startTime);
            var signalRaws = db.SignalStrengthRaws.GetByTime(timePeriod.startTime, timePeriod.endTime)
                .OrderBy(raw => raw.time);

            long roamingDuration = 0;
            var isRoaming = prevRaw?.cellularIsRoaming == 1;
            var since = timePeriod.startTime;
            foreach (var raw in signalRaws) {
                if (isRoaming) {
                    roamingDuration += raw.time - since;
                }

                isRoaming = raw.cellularIsRoaming == 1;
                since = raw.time;
            }

            if (isRoaming) {
                roamingDuration += timePeriod.endTime - since;
            }

            return roamingDuration;
        }
    }
}
