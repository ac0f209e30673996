using DataStore.Utils;
using System.Collections.Generic;
using Windows.Devices.Geolocation;
using XSightService.Cookers.Location;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;
using XSightService.LiveView.Utils;

namespace XSightService.LiveView.Monitors
{
    public class LocationMonitor : BaseMonitor
    {
        private const string TAG = "LocationMonitor";

        public const int TID = 0;

        /// <summary>
        /// Holds the singleton captured when the monitor was constructed, not the instance current
        /// at each Collect.
        /// </summary>
        private readonly ILocationApi locationApi = LocationMonitorApi.instance;

        public override void Start(INotify session)
        {
            Log.D(TAG, "Start");
            // Returns immediately, because the locator setup runs in the background and the first
            // Collect calls may report no fix.
            locationApi.Start();
        }

        public override void Collect(Dictionary<int, ILvSession>.ValueCollection sessions)
        {
            Log.D(TAG, "Collect");
            // Read once so every session gets the same cached position in this round. Collect
            // never waits for a new fix.
            Coordinate? lastLocation = locationApi.lastLocation;
            foreach (ILvSession session in sessions)
            {
                if (!lastLocation.HasValue)
                    session.Notify(TID, new LvError(LvError.ERROR_FAILED_TO_COLLECT));
                else
                    session.Notify(TID, lastLocation.ToString());
            }
        }

        public override void Stop()
        {
            Log.D(TAG, "Stop");
        }

    }

}
