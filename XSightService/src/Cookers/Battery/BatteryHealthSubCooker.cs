/*
 * Keeps only the last sample of the period and reports its health as a share of rated capacity in
 * hundredths of a percent, or 0 when no sample arrived.
 */
using DataStore;
using DataStore.CollectorRaws;
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSightService.Cookers.Battery
{
    class BatteryHealthSubCooker : IBatteryCooker, ISubCooker<int>
    {
        public const string NAME = "battery_health";

        private BatteryRaw? batteryRaw = null;

        public void ProcessRaw(BatteryRaw raw)
        {
            batteryRaw = raw;
        }

        public int GetAggregate()
        {
            if (batteryRaw == null)
            {
                return 0;
            }

            const int maxBatteryHealth = 10000;
            int ratedCapacity = Util.GetBatteryRatedCapacity(1);
            // Clamped at 10000. For example, health 3000 against a rated 4000 gives 30000000 /
            // 4000 = 7500.
            return batteryRaw.health > ratedCapacity ?
                maxBatteryHealth :
                (maxBatteryHealth * batteryRaw.health) / ratedCapacity;
        }
    }
}
