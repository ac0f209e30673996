/*
 * Summarizes smart battery readings per battery for a period: charge gained, time and level
 * discharged, latest cycle count and charge level, and average capacity. slotInfoMap holds running
 * totals for the battery now in each slot; when a slot's battery changes, or the walk ends, those
 * totals merge into batteryInfoMap by battery id. Cook sets timePeriod and clears both maps first,
 * since the instance keeps them between cooks and the merge uses the period.
 */
using DataStore;
using Newtonsoft.Json;
using XSightService.Messengers.Messages;
using XSightService.Model;
using DataStore.CollectorRaws;
using static DataStore.Utils.Log;
using static XSightService.Utils.Util;

namespace XSightService.Cookers {
    public class SmartBatteryCooker : BaseCooker {
        private IEnumerable<SmartBatteryRaw> smartBatteryRaws = new List<SmartBatteryRaw>();
        private readonly Dictionary<int, SlotInfo> slotInfoMap = new();
        private readonly Dictionary<string, SmartBatteryData> batteryInfoMap = new();
        public const string TAG = "SmartBatteryCooker";
        public const string NAME = "smart_battery_cooker";
        private global::XSightService.Utils.TimePeriod timePeriod;

        public override List<string> requiredCollectors => new() {
            "smart_battery_collector",
        };

        public override void Cook(global::XSightService.Utils.TimePeriod timePeriod, bool isFirstCook, CookedDataMsg cookedDataMsg) {
            this.timePeriod = timePeriod;
            ClearMaps();
            using (var db = new XSightDbContext()) {
                smartBatteryRaws = db.SmartBatteryRaws.GetByTime(timePeriod.startTime, timePeriod.endTime);
            }

            foreach (var sbRaw in smartBatteryRaws) {
                // An empty batteryId marks an empty slot and passes even without capacity, so it
                // can close the slot's totals; other readings need a positive capacity, keeping
                // chargeLevel's division nonzero.
                if((sbRaw.currentCapacity > 0) || (sbRaw.batteryId == "")){
                    UpdateSlotMap(sbRaw);
                }

            }
            // UpdateSlotMap merges only on a battery change, so slots still open are merged here.
            if (slotInfoMap.Count > 0) {
                MoveSlotInfoMapValuesToBattInfoMap();
            }

            D(TAG, JsonConvert.SerializeObject(batteryInfoMap.Values));
            cookedDataMsg.smartDataList.AddRange(batteryInfoMap.Values);
        }

        public override string GetName() {
            return NAME;
        }

        public override void OnSuccessfulCook() {
        }

        private void ClearMaps() {
            slotInfoMap.Clear();
            batteryInfoMap.Clear();
        }

        /// <summary>
        /// A different id in a tracked slot, empty included, closes its totals; a new slot opens
        /// only for a real battery. A battery already seen this period starts without an earlier
        /// reading; an unseen one is seeded from the slot's reading in the previous 30 minutes.
        /// </summary>
        private void UpdateSlotMap(SmartBatteryRaw sbRaw) {
            if (slotInfoMap.TryGetValue(sbRaw.slot, out var slotInfo)) {
                if (slotInfo.batteryId == sbRaw.batteryId) {
                    UpdateSlotInfo(slotInfo, sbRaw);
                } else {
                    MoveSlotInfoToBattInfoMap(slotInfo);
                    slotInfoMap.Remove(slotInfo.slot);
                    if (sbRaw.batteryId != "") {
                        slotInfoMap.Add(sbRaw.slot, GetNewSlotInfo(sbRaw, null));
                    }
                }
            } else {
                if (sbRaw.batteryId != "") {
                    if (batteryInfoMap.ContainsKey(sbRaw.batteryId) ||
                        IsSlotInfoMapContains(sbRaw.batteryId)) {
                        slotInfoMap.Add(sbRaw.slot, GetNewSlotInfo(sbRaw, null));
                    } else {
                        slotInfoMap.Add(sbRaw.slot, GetNewSlotInfo(sbRaw, GetPrevSbRaw(sbRaw)));
                    }
                }
            }
        }

        /// <summary>
        /// Example: charge 500 at time 1000 then 450 at time 61000 adds 60000 to dischargeTime and
        /// 50 to dischargeLevel. chargeLevel is an integer percent, so 450 of capacity 900 gives
        /// 50.
        /// </summary>
        private static void UpdateSlotInfo(SlotInfo slotInfo, SmartBatteryRaw sbRaw) {
            if (sbRaw.currentCharge >= slotInfo.currentCharge) {
                slotInfo.chargeGain += sbRaw.currentCharge - slotInfo.currentCharge;
            } else {
                slotInfo.dischargeTime += sbRaw.time - slotInfo.time;
                slotInfo.dischargeLevel += slotInfo.currentCharge - sbRaw.currentCharge;
            }

            slotInfo.time = sbRaw.time;
            slotInfo.cycleCount = sbRaw.cycleCount;
            slotInfo.currentCharge = sbRaw.currentCharge;
            slotInfo.chargeLevel = sbRaw.currentCharge * 100 / sbRaw.currentCapacity;
        }

        /// <summary>
        /// A new entry's capacity is the truncated average of this battery's positive-capacity
        /// readings; one always exists, since only a reading with a non-empty id opens a slot, and
        /// Cook's filter requires it to have capacity.
        /// </summary>
        private void MoveSlotInfoToBattInfoMap(SlotInfo slotInfo) {
            if (batteryInfoMap.TryGetValue(slotInfo.batteryId, out var sbData)) {
                sbData.cycleCount = slotInfo.cycleCount;
                sbData.chargeGain += slotInfo.chargeGain;
                sbData.chargeLevel = slotInfo.chargeLevel;
                sbData.dischargeTime += slotInfo.dischargeTime;
                sbData.dischargeLevel += slotInfo.dischargeLevel;
            } else {
                batteryInfoMap.Add(slotInfo.batteryId, new SmartBatteryData(timePeriod) {
                    mfgBatteryId = slotInfo.batteryId,
                    cycleCount = slotInfo.cycleCount,
                    chargeGain = slotInfo.chargeGain,
                    chargeLevel = slotInfo.chargeLevel,
                    dischargeTime = slotInfo.dischargeTime,
                    dischargeLevel = slotInfo.dischargeLevel,
                    currentCapacity = (int)smartBatteryRaws
                        .Where(it => it.batteryId == slotInfo.batteryId && it.currentCapacity > 0)
                        .Select(it => it.currentCapacity)
                        .Average()
                });
            }
        }

        /// <summary>
        /// With no previous reading all three deltas are 0. Example: previous charge 400 and
        /// current 420 give chargeGain 20.
        /// </summary>
        internal static SlotInfo GetNewSlotInfo(SmartBatteryRaw sbRaw, SmartBatteryRaw prevSbRaw) {
            var prevTime = prevSbRaw?.time ?? sbRaw.time;
            var prevCharge = prevSbRaw?.currentCharge ?? sbRaw.currentCharge;

            return new SlotInfo {
                chargeGain = sbRaw.currentCharge > prevCharge ? sbRaw.currentCharge - prevCharge : 0,
                dischargeTime = sbRaw.currentCharge < prevCharge ? sbRaw.time - prevTime : 0,
                dischargeLevel = sbRaw.currentCharge < prevCharge ? prevCharge - sbRaw.currentCharge : 0,
                slot = sbRaw.slot,
                time = sbRaw.time,
                batteryId = sbRaw.batteryId,
                cycleCount = sbRaw.cycleCount,
                currentCharge = sbRaw.currentCharge,
                currentCapacity = sbRaw.currentCapacity,
                chargeLevel = sbRaw.currentCharge * 100 / sbRaw.currentCapacity
            };
        }

        /// <summary>
        /// Takes the slot's last returned reading before this one and uses it only when it has the
        /// same battery id.
        /// </summary>
        private static SmartBatteryRaw GetPrevSbRaw(SmartBatteryRaw sbRaw) {
            IEnumerable<SmartBatteryRaw> sbRaws;
            using (var db = new XSightDbContext()) {
                sbRaws = db.SmartBatteryRaws
                    .GetByTime(sbRaw.time - GetMillisFromMin(30), sbRaw.time - 1);
            }

            var rawsBySlot = sbRaws.Where(it => it.slot == sbRaw.slot)
                .ToList();

            if (!rawsBySlot.Any()) {
                return null;
            }

            var prevRaw = rawsBySlot.Last();
            if (prevRaw is not null && sbRaw.batteryId == prevRaw.batteryId) {
                return prevRaw;
            }

            return null;
        }

        private void MoveSlotInfoMapValuesToBattInfoMap() {
            foreach (var slotInfo in slotInfoMap.Values) {
                MoveSlotInfoToBattInfoMap(slotInfo);
            }
        }

        internal bool IsSlotInfoMapContains(string batteryId) {
            // With no match, FirstOrDefault yields a default pair whose Value is null.
            return slotInfoMap.FirstOrDefault(it => it.Value.batteryId == batteryId).Value != null;
        }
    }
}
