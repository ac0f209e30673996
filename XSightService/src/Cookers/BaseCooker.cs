/*
 * Defines what every cooker provides (required collectors, a cook into a shared message, a success
 * hook and a name) and a factory from data type to cooker.
 */
using XSightService.Messengers.Messages;
using XSightService.Utils;

namespace XSightService.Cookers {
    public abstract class BaseCooker {
        public abstract List<string> requiredCollectors { get; }
        public abstract void Cook(TimePeriod timePeriod, bool isFirstCook, CookedDataMsg cookedDataMsg);
        public abstract void OnSuccessfulCook();
        public abstract string GetName();

        /// <summary>
        /// Returns a new cooker on each call, and null for any type not listed.
        /// </summary>
        public static BaseCooker GetCooker(CookedDataType cookedDataType) =>
            cookedDataType switch {
                CookedDataType.BatteryUsed => new DeviceDataCooker(),
                CookedDataType.Location => new LocationCooker(),
                CookedDataType.Application => new AppEventCooker(),
                CookedDataType.DataUsed => new AppDataUsageCooker(),
                CookedDataType.SmartUsed => new SmartBatteryCooker(),
                _ => null
            };
    }
}
