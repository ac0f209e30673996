using DataStore.Utils;
using System.Collections.Generic;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;

namespace XSightService.LiveView.Monitors
{
    public class FlagMonitor : BaseMonitor
    {
        private const string TAG = "FlagMonitor";

        public const int TID = 9;

        public override void Start(INotify session)
        {
            Log.D(TAG, "Start");
        }

        public override void Collect(Dictionary<int, ILvSession>.ValueCollection sessions)
        {
            foreach (ILvSession session in sessions)
            {
                // Sends this fixed text to every session on each collect.
                session.Notify(TID, "Flat tire on truck ");
            }
        }

        public override void Stop()
        {
        }
    }
}
