/*
 * Sums the time spent plugged in across consecutive samples and reports it in four-minute units.
 */
using DataStore;
using DataStore.CollectorRaws;
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSightService.Cookers.Battery
{
    class BatteryChargeTypeSubCooker : IBatteryCooker, ISubCooker<int>
    {
        public const string NAME = "battery_charge_type";

        private static readonly long THIRTY_MINUTES = Util.GetMillisFromMin(30);

        private int acChargeDuration = 0;
        private BatteryRaw? prevBatteryRaw = null;

        public BatteryChargeTypeSubCooker(TimePeriod timePeriod)
        {
            using XSightDbContext context = new();
            prevBatteryRaw = context.BatteryRaws.GetRawBeforeOrAt(timePeriod.startTime);
        }

        public void ProcessRaw(BatteryRaw batteryRaw)
        {
            // The interval since the previous sample counts as charging when that previous sample
            // was plugged (above 1). The constructor seeds it from the last sample at or before
            // the period start.
            if (prevBatteryRaw?.plugged > 1)
            {
                int chargingDuration = (int)(batteryRaw.time - prevBatteryRaw.time);
                // Gaps of 30 minutes or more are skipped entirely rather than capped.
                if (chargingDuration < THIRTY_MINUTES)
                {
                    acChargeDuration += chargingDuration;
                }
            }
            
            prevBatteryRaw = batteryRaw;
        }

        public int GetAggregate()
        {
            if (acChargeDuration == 0)
            {
                return 0;
            }

            // Rounds milliseconds to the nearest 240000, which is four minutes: 360000 gives
            // 480000 / 240000 = 2, and 100000 gives 0.
            return (acChargeDuration + 120000) / 240000;
        }
    }
}
