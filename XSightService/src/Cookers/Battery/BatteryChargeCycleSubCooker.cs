/*
 * Sums battery level drops, and the time over which they happened, across the period's samples. It
 * reports the discharge time, capped at the period length, in seconds, together with the total
 * drop.
 */
using DataStore;
using DataStore.CollectorRaws;
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSightService.Cookers.Battery
{
    public class BatteryChargeCycleSubCooker : IBatteryCooker, ISubCooker<ChargeCycle>
    {
        public const string NAME = "battery_charge_cycle";

        private int totalLevelDrop = 0;
        private long totalDischargeTime = 0;
        private BatteryRaw? prevBatteryRaw = null;
        private readonly TimePeriod timePeriod;

        public BatteryChargeCycleSubCooker(TimePeriod timePeriod)
        {
            this.timePeriod = timePeriod;
        }

        public void ProcessRaw(BatteryRaw batteryRaw)
        {
            // On the first sample, seeds the previous reading from the last stored sample at or
            // before the period start, so a drop across the period boundary is counted. If none
            // exists, the first sample only becomes the baseline.
            if (prevBatteryRaw == null)
            {
                using XSightDbContext context = new();
                prevBatteryRaw = context.BatteryRaws.GetRawBeforeOrAt(timePeriod.startTime);
            }

            if (prevBatteryRaw != null)
            {
                // Only falling intervals count. Going from 80 to 75 over 600000 ms adds 5 to the
                // drop and 600000 to the time; rising and flat intervals add nothing.
                if (prevBatteryRaw.level > batteryRaw.level)
                {
                    totalLevelDrop += prevBatteryRaw.level - batteryRaw.level;
                    totalDischargeTime += (batteryRaw.time - prevBatteryRaw.time);
                }
            }

            prevBatteryRaw = batteryRaw;
        }

        public ChargeCycle GetAggregate()
        {
            // The seeded sample can predate the period start, so the summed time is capped at the
            // period length.
            if (timePeriod.endTime - timePeriod.startTime < totalDischargeTime)
            {
                totalDischargeTime = timePeriod.endTime - timePeriod.startTime;
            }

            totalDischargeTime = Util.GetSecondsFromMillis(totalDischargeTime);
            return new ChargeCycle((int)totalDischargeTime, totalLevelDrop);
        }
    }
}
