/*
 * Drives the battery sub-cookers for one period. It reads the period's battery samples once and
 * hands each sample, in order, to every registered sub-cooker. Callers then fetch each result by
 * the sub-cooker's name. The aggregates reflect only the samples DoCooking has fed in, so it must
 * run first.
 */
using DataStore;
using DataStore.CollectorRaws;
using System.Collections.Generic;
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSightService.Cookers.Battery
{
    public class BatteryCookerHelper
    {
        private readonly Dictionary<string, IBatteryCooker> batteryCookers;
        private readonly TimePeriod timePeriod;

        public BatteryCookerHelper(TimePeriod timePeriod)
        {
            this.timePeriod = timePeriod;
            // Construction already hits the database, because the charge-type and charge-pattern
            // constructors read the sample before the period start and the persisted overcharge
            // time.
            batteryCookers = new Dictionary<string, IBatteryCooker>
            {
                { BatteryLevelSubCooker.NAME, new BatteryLevelSubCooker() },
                { BatteryChargeCycleSubCooker.NAME, new BatteryChargeCycleSubCooker(timePeriod) },
                { BatteryChargeTypeSubCooker.NAME, new BatteryChargeTypeSubCooker(timePeriod) },
                { BatteryChargePatternSubCooker.NAME, new BatteryChargePatternSubCooker(this.timePeriod) },
                { BatteryHealthSubCooker.NAME, new BatteryHealthSubCooker() }
            };
        }

        public void DoCooking()
        {
            IEnumerable<BatteryRaw> batteryRaws = GetBatteryRaws();
            foreach (BatteryRaw raw in batteryRaws)
            {
                CookData(raw);
            }
        }

        public T GetAggregateOf<T>(string cookerName)
        {
            // The type argument must match the sub-cooker's ISubCooker type: ChargeCycle for the
            // charge-cycle cooker and int for the others. A mismatch throws InvalidCastException
            // and an unknown name throws KeyNotFoundException.
            ISubCooker<T> subCooker = (ISubCooker<T>)batteryCookers[cookerName];
            return subCooker.GetAggregate();
        }

        private void CookData(BatteryRaw batteryRaw)
        {
            foreach (IBatteryCooker batteryCooker in batteryCookers.Values)
            {
                batteryCooker.ProcessRaw(batteryRaw);
            }
        }

        private IEnumerable<BatteryRaw> GetBatteryRaws()
        {
            using XSightDbContext context = new();
            return context.BatteryRaws.GetByTime(timePeriod.startTime, timePeriod.endTime);
        }
    }
}
