/*
 * Battery statistics for one TimePeriod: discharge level and time, charge gain and level,
 * capacity, cycle and remove counts, and a manufacturer battery id that defaults to empty.
 */
using XSightService.Utils;

namespace XSightService.Model
{
    public class SmartBatteryData
    {
        public TimePeriod timePeriod { get; set; }
        public int dischargeLevel { get; set; }
        public long dischargeTime { get; set; }
        public int chargeGain { get; set; }
        public int currentCapacity { get; set; }
        public int chargeLevel { get; set; }
        public int cycleCount { get; set; }
        public int removeCount { get; set; }
        public string mfgBatteryId { get; set; } = string.Empty;
    
        public SmartBatteryData(TimePeriod timePeriod)
        {
            this.timePeriod = timePeriod;
        }
    }
}
