using DataStore.Enums;
using DataStore.Utils;
using System.Collections.Generic;
using System.Management;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;
using XSightService.LiveView.Utils;

namespace XSightService.LiveView.Monitors
{
    public class CellularSignalMonitor : BaseMonitor
    {
        private const string TAG = "CellularSignalMonitor";

        public const int TID = 3;

        public override void Start(INotify session)
        {
            Log.D(TAG, "Start");
        }

        public override void Collect(Dictionary<int, ILvSession>.ValueCollection sessions)
        {
            Log.D(TAG, "Collect");
            int? strength = null;
            // Signal is read only when a modem reports OK. Otherwise strength stays null and
            // sessions get LvError(2). A modem with no netsh match reports 0.
            if (IsSimCardInserted())
            {
                strength = NetshUtils.GetSignalStrengthPercentage(NetworkType.Cellular);
            }
            foreach (ILvSession session in sessions)
            {
                if (strength.HasValue)
                    session.Notify(TID, strength);
                else
                    session.Notify(TID, new LvError(LvError.ERROR_FAILED_TO_COLLECT));
            }
        }

        private static bool IsSimCardInserted()
        {
            try
            {
                using ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_POTSModem");
                using ManagementObjectCollection modems = searcher.Get();
                foreach (ManagementObject modem in modems)
                {
                    // Any modem with Status "OK" counts as present. A WMI failure is treated as no
                    // SIM.
                    if (modem["Status"].ToString() == "OK")
                        return true;
                }
            }
            catch (ManagementException) { }
            return false;
        }

        public override void Stop()
        {
            Log.D(TAG, "Stop");
        }

    }

}
