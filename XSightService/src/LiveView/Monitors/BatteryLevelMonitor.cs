using DataStore.Utils;
using System.Collections.Generic;
using Windows.Devices.Power;
using Windows.System.Power;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;

namespace XSightService.LiveView.Monitors
{
    public class BatteryLevelMonitor : BaseMonitor
    {
        private const string TAG = "BatteryLevelMonitor";

        public const int TID = 7;

        public override void Start(INotify session)
        {
            Log.D(TAG, "Start");
        }

        public override void Collect(Dictionary<int, ILvSession>.ValueCollection sessions)
        {
            Log.D(TAG, "Collect");
            BatteryReport report = Battery.AggregateBattery.GetReport(); 
            // Remaining is multiplied by 100 before the integer division so the result does not
            // truncate to 0; for example 30000 * 100 / 40000 = 75. A missing capacity counts as 0
            // remaining or divides by 1.
            int percentage = (report.RemainingCapacityInMilliwattHours ?? 0) * 100 / (report.FullChargeCapacityInMilliwattHours ?? 1);
            foreach (ILvSession session in sessions)
            {
                // Without a battery, every session gets LvError(2) instead of the computed value.
                if (report.Status == BatteryStatus.NotPresent)
                    session.Notify(TID, new LvError(LvError.ERROR_FAILED_TO_COLLECT));
                else
                    session.Notify(TID, percentage);
            }
        }

        public override void Stop()
        {
            Log.D(TAG, "Stop");
        }
    }

}
