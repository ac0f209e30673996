using DataStore.CollectorRaws;
using DataStore.Utils;
using Windows.Devices.Power;
using Windows.System.Power;
using XSightService.Managers;
using XSightService.Model;

namespace XSightService.Utils.BatteryUtils
{
    /// <summary>
    /// Singleton that subscribes to aggregate battery updates in its constructor, so the first
    /// access to instance starts listening.
    /// </summary>
    public sealed class BatteryReportReceiver : IDisposable
    {
        public const string TAG = "BatteryStatusReceiver";
        private static readonly object LOCK_OBJECT = new object();
        private static BatteryReportReceiver? batteryReportReceiver;

        private BatteryReportReceiver()
        {
            Battery.AggregateBattery.ReportUpdated += OnBatteryReportUpdate;
        }

        public static BatteryReportReceiver instance
        {
            get
            {
                lock (LOCK_OBJECT)
                {
                    if (batteryReportReceiver == null)
                    {
                        batteryReportReceiver = new BatteryReportReceiver();
                    }
                    return batteryReportReceiver;
                }
            }
        }

        public void StartReceiver(EventHandler<BatteryRaw> batteryEventHandler)
        {
            EventBus.BatteryReportReceivers += batteryEventHandler;
        }

        /// <summary>
        /// Updates raised by the system carry no time period, so the report is stamped with the
        /// current time.
        /// </summary>
        private void OnBatteryReportUpdate(Battery? sender, object? args)
        {
            PublishBatteryReport(null);
        }

        public void CollectReceiver(TimePeriod timePeriod)
        {
            PublishBatteryReport(timePeriod);
        }

        private static void PublishBatteryReport(TimePeriod? timePeriod)
        {
            // Uses the same lock as singleton creation, so report reads and posts never overlap.
            lock (LOCK_OBJECT)
            {
                var batteryReport = Battery.AggregateBattery.GetReport();
                // Devices without a battery post nothing.
                if (batteryReport.Status != BatteryStatus.NotPresent)
                {
                    Log.D(TAG, "battery present and collecting battery report");
                    EventBus.Post(GetBatteryRaw(batteryReport, timePeriod));
                }
            }
        }

        public void StopReceiver(EventHandler<BatteryRaw> batteryEventHandler)
        {
            EventBus.BatteryReportReceivers -= batteryEventHandler;
            if (EventBus.GetSubscriptionCount<BatteryRaw>() == 0)
            {
                Dispose();
            }
        }

        private static BatteryRaw GetBatteryRaw(BatteryReport batteryReport, TimePeriod? timePeriod)
        {
            // Example: 30000 of 60000 mWh gives 50. A missing remaining capacity counts as 0. A
            // missing full capacity divides by -1, which gives 0 or a negative percentage.
            int chargePercentage = (int)Math.Round((batteryReport.RemainingCapacityInMilliwattHours ?? 0) * 100d / (batteryReport.FullChargeCapacityInMilliwattHours ?? -1));
            // On-demand collection is stamped with the end of the requested period.
            return new BatteryRaw(timePeriod?.endTime ?? DateTimeOffset.Now.ToUnixTimeMilliseconds(),
                chargePercentage,
                 (batteryReport.FullChargeCapacityInMilliwattHours ?? -1),
                0,
                 (int)batteryReport.Status);
        }

        public void Dispose()
        { 
            Battery.AggregateBattery.ReportUpdated -= OnBatteryReportUpdate;
            // The next access to instance builds a receiver that listens again.
            lock (LOCK_OBJECT) batteryReportReceiver = null;
            GC.SuppressFinalize(this);
        }
    }
}
