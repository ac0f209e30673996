/*
 * Averages the battery level over all samples of the period.
 */
using DataStore.CollectorRaws;
using System;
using XSightService.Cookers.Models;

namespace XSightService.Cookers.Battery
{
    class BatteryLevelSubCooker : IBatteryCooker, ISubCooker<int>
    {
        public const string NAME = "battery_level";

        private double batteryLevelTotal = 0;
        private int batteryRawCount = 0;

        public void ProcessRaw(BatteryRaw batteryRaw)
        {
            batteryLevelTotal += batteryRaw.level;
            batteryRawCount++;
        }

        public int GetAggregate()
        {
            // Rounds up: levels 50 and 51 average 50.5 and report 51. No samples gives 0.
            return batteryRawCount <= 0 ? 0 : (int)Math.Ceiling(batteryLevelTotal / batteryRawCount);
        }
    }
}
