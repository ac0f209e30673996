/*
 * Holds one reading for a battery in a given slot: its charge, capacity and cycle count, plus the
 * battery and package identifiers, stamped with its collection time.
 */
using DataStore.Interfaces;

namespace DataStore.CollectorRaws
{
    public class SmartBatteryRaw : ITableRaw, ICollectorRaw
    {
        public int Id { get; set; }
        public long time { get; set; }
        public string packageName { get; set; }
        /// <summary>
        /// slot tells apart readings for different batteries taken at the same time. It is stored
        /// as given.
        /// </summary>
        public int slot { get; set; }
        public string batteryId { get; set; }
        public int currentCharge { get; set; }
        public int currentCapacity { get; set; }
        public int cycleCount { get; set; }

        public SmartBatteryRaw(long time, string packageName, int slot, string batteryId, int currentCharge, int currentCapacity, int cycleCount)
        {
            this.time = time;
            this.packageName = packageName;
            this.slot = slot;
            this.batteryId = batteryId;
            this.currentCharge = currentCharge;
            this.currentCapacity = currentCapacity;
            this.cycleCount = cycleCount;
        }
    }
}
