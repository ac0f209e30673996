/*
 * Produces at most one device record per period from battery aggregates, the latest free-storage
 * reading and roaming duration, and adds it to the shared message.
 */
using Newtonsoft.Json;
using XSightService.Cookers.Battery;
using XSightService.Cookers.Models;
using XSightService.Cookers.Signal;
using XSightService.Cookers.Storage;
using XSightService.Messengers.Messages;
using XSightService.Utils;
using static DataStore.Utils.Log;

namespace XSightService.Cookers {
    internal class DeviceDataCooker : BaseCooker {
        private const string TAG = "DeviceDataCooker";
        private const string NAME = "device_data_cooker";

        public override List<string> requiredCollectors => new() {
            "battery_collector", "storage_usage_collector", "signal_strength_collector"
        };

        public override void Cook(TimePeriod timePeriod, bool isFirstCook, CookedDataMsg cookedDataMsg) {
            D(TAG, "cooking started");
            var batteryCookerHelper = new BatteryCookerHelper(timePeriod);
            // The helper cooks once here; each field below then reads one of its aggregates by
            // key.
            batteryCookerHelper.DoCooking();

            // Temperature is always sent as 0. Free storage comes from the latest reading at or
            // before the period end, so it can predate the period.
            var deviceData = new DeviceData(timePeriod) {
                level = batteryCookerHelper.GetAggregateOf<int>("battery_level"),
                chargeType = batteryCookerHelper.GetAggregateOf<int>("battery_charge_type"),
                chargeCycle = batteryCookerHelper.GetAggregateOf<ChargeCycle>("battery_charge_cycle"),
                chargePattern = batteryCookerHelper.GetAggregateOf<int>("battery_charge_pattern"),
                temperature = 0,
                batteryHealth = batteryCookerHelper.GetAggregateOf<int>("battery_health"),
                freeStorage = new FreeStorageSubCooker(timePeriod).GetAggregate(),
                roamingDuration = new RoamingDurationSubCooker(timePeriod).GetAggregate()
            };

            // A level of 0 drops the whole record, storage and roaming included, though the log
            // line below still runs.
            if (deviceData.level != 0) {
                cookedDataMsg.deviceDataList.Add(deviceData);
            }

            D(TAG, JsonConvert.SerializeObject(deviceData));
        }

        public override string GetName() {
            return NAME;
        }


        public override void OnSuccessfulCook() {
        }
    }
}
