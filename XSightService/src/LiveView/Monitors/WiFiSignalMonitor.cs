/*
 * Sends the wireless signal strength percentage from NetshUtils to every live-view session under
 * topic id 4 on each Collect. Start and Stop only log.
 */
using DataStore.Enums;
using DataStore.Utils;
using System.Collections.Generic;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Utils;

namespace XSightService.LiveView.Monitors
{
    public class WiFiSignalMonitor : BaseMonitor
    {
        private const string TAG = "WiFiSignalMonitor";
        public const int TID = 4;

        public override void Start(INotify session)
        {
            Log.D(TAG, "Start");
        }

        public override void Collect(Dictionary<int, ILvSession>.ValueCollection sessions)
        {
            Log.D(TAG, "Collect");
            // The value is read once per Collect and shared, so every session gets the same
            // reading.
            var wifiSignalPercentage = NetshUtils.GetSignalStrengthPercentage(NetworkType.Wireless);

            foreach (ILvSession session in sessions)
            {
                session.Notify(TID, wifiSignalPercentage);
            }
        }


        public override void Stop()
        {
            Log.D(TAG, "Stop");
        }
    }
}
