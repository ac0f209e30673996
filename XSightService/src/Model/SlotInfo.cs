/*
 * Per-slot battery record: slot number, timestamp, cycle count, charge and discharge figures, and
 * a battery id that defaults to the empty string.
 */
namespace XSightService.Model
{
    public class SlotInfo
    {
        public int slot { get; set; }
        public long time { get; set; }
        public int cycleCount { get; set; }
        public int chargeLevel { get; set; }
        public int currentCharge { get; set; }
        public int currentCapacity { get; set; }
        public int chargeGain { get; set; }
        public int dischargeLevel { get; set; }
        public long dischargeTime { get; set; }
        public string batteryId { get; set; } = string.Empty;
    }
}
