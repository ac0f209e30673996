using DataStore.Utils;
using System;
using System.Collections.Generic;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;

namespace XSightService.LiveView.Monitors
{
    public class DeviceNameMonitor : BaseMonitor
    {
        private const string TAG = "DeviceNameMonitor";

        public const int TID = 5;

        public override void Start(INotify session)
        {
            Log.D(TAG, "Start");
        }

        public override void Collect(Dictionary<int, ILvSession>.ValueCollection sessions)
        {
            Log.D(TAG, "Collect");

            foreach (ILvSession session in sessions)
            {
                // Environment.MachineName is the NetBIOS computer name.
                session.Notify(TID, Environment.MachineName);
            }
        }

        public override void Stop()
        {
            Log.D(TAG, "Stop");
        }
    }

}
