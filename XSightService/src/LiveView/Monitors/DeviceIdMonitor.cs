using DataStore.Utils;
using System.Collections.Generic;
using Windows.Security.ExchangeActiveSyncProvisioning;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;
namespace XSightService.LiveView.Monitors
{
    public class DeviceIdMonitor : BaseMonitor
    {
        private const string TAG = "DeviceIdMonitor";
        public const int TID = 6;

        public override void Start(INotify session)
        {
            Log.D(TAG, "Start");
        }

        public override void Collect(Dictionary<int, ILvSession>.ValueCollection sessions)
        {
            Log.D(TAG, "Collect");
            // Reports SystemProductName, the device model, under this topic id.
            EasClientDeviceInformation deviceInformation = new EasClientDeviceInformation();
            string name = deviceInformation.SystemProductName;
            foreach (ILvSession session in sessions)
            {
                session.Notify(TID, name);
            }
        }

        public override void Stop()
        {
            Log.D(TAG, "Stop");
        }
    }

}
