// Stand-in for the Windows host API (WinRT Windows.Devices.Power and Windows.System.Power): the
// aggregate battery, read from the "battery" member of the device file.
using Newtonsoft.Json.Linq;
using Stubs;
using Windows.Foundation;
using Windows.System.Power;

namespace Windows.System.Power
{
    public enum BatteryStatus
    {
        NotPresent = 0,
        Discharging = 1,
        Idle = 2,
        Charging = 3
    }
}

namespace Windows.Devices.Power
{
    /// <summary>
    /// ReportUpdated is raised when the "battery" member of the device file changes.
    /// </summary>
    public sealed class Battery
    {
        private const string SECTION = "battery";
        private static readonly Battery aggregateBattery = new Battery();

        public event TypedEventHandler<Battery, object>? ReportUpdated;

        public static Battery AggregateBattery => aggregateBattery;

        private Battery()
        {
            DeviceFile.Changed += OnDeviceFileChanged;
        }

        public BatteryReport GetReport() => new BatteryReport(DeviceFile.Section(SECTION) as JObject);

        private void OnDeviceFileChanged(JObject before, JObject after)
        {
            if (DeviceFile.SectionChanged(before, after, SECTION))
            {
                ReportUpdated?.Invoke(this, new object());
            }
        }
    }

    /// <summary>
    /// Without a battery the status is NotPresent and the capacities are null. The status, when the
    /// file gives none, follows the charge rate: positive charges, negative discharges.
    /// </summary>
    public sealed class BatteryReport
    {
        internal BatteryReport(JObject? battery)
        {
            if (battery == null)
            {
                Status = BatteryStatus.NotPresent;
                return;
            }
            RemainingCapacityInMilliwattHours = (int?)battery["remainingCapacityInMilliwattHours"];
            FullChargeCapacityInMilliwattHours = (int?)battery["fullChargeCapacityInMilliwattHours"];
            DesignCapacityInMilliwattHours = (int?)battery["designCapacityInMilliwattHours"];
            var chargeRate = (int?)battery["chargeRateInMilliwatts"] ?? 0;
            Status = Enum.TryParse((string?)battery["status"], true, out BatteryStatus status)
                ? status
                : chargeRate > 0 ? BatteryStatus.Charging : chargeRate < 0 ? BatteryStatus.Discharging : BatteryStatus.Idle;
        }

        public int? RemainingCapacityInMilliwattHours { get; }

        public int? FullChargeCapacityInMilliwattHours { get; }

        public int? DesignCapacityInMilliwattHours { get; }

        public BatteryStatus Status { get; }
    }
}
