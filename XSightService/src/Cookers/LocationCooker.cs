/*
 * Turns location and signal readings into location records, carrying the last record across cooks
 * so each period starts from the previous one.
 */
using Newtonsoft.Json;
using XSightService.Cookers.Location;
using XSightService.Cookers.Models;
using XSightService.Messengers.Messages;
using XSightService.Utils;
using static DataStore.Utils.Log;

namespace XSightService.Cookers {
    internal class LocationCooker : BaseCooker {
        /// <summary>
        /// Loaded when the cooker is built; Cook updates it in memory, and only OnSuccessfulCook
        /// writes it back to storage.
        /// </summary>
        private LocationSignalData lastLocSig = DbUtil.GetSigLoc();
        private const string TAG = "LocationCooker";
        private const string NAME = "location_cooker";

        public override List<string> requiredCollectors => new() {
            "location_collector", "signal_strength_collector"
        };

        public override void Cook(TimePeriod timePeriod, bool isFirstCook, CookedDataMsg cookedDataMsg) {
            var locationSignalCooker = new LocationSubCooker(timePeriod, lastLocSig);
            var locSigList = locationSignalCooker.GetAggregate();
            cookedDataMsg.locDataList.AddRange(locSigList);
            // Checks the message's whole list, so entries already present count even when this
            // cook added none.
            if (cookedDataMsg.locDataList.Count != 0) {
                lastLocSig = cookedDataMsg.locDataList.Last();
            }

            D(TAG, "last loc signal " + JsonConvert.SerializeObject(lastLocSig));
            D(TAG, JsonConvert.SerializeObject(locSigList));
        }

        public override string GetName() {
            return NAME;
        }

        public override void OnSuccessfulCook() {
            DbUtil.SetSigLoc(lastLocSig);
        }
    }
}
