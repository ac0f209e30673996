/*
 * Reports physical memory use as a whole percentage to every live-view session under topic id 2.
 * Each Collect queries WMI Win32_OperatingSystem, adds up total visible memory and used memory
 * (total minus free) over the returned objects, and divides. Start and Stop only log.
 */
using DataStore.Utils;
using System;
using System.Collections.Generic;
using System.Management;
using XSightService.LiveView.Interfaces;

namespace XSightService.LiveView.Monitors
{
    public class UsedMemoryMonitor : BaseMonitor
    {
        private const string TAG = "UsedMemoryMonitor";
        public const int TID = 2;

        public override void Start(INotify session)
        {
            Log.D(TAG, "Start");
        }

        public override void Collect(Dictionary<int, ILvSession>.ValueCollection sessions)
        {
            Log.D(TAG, "Collect");
            var query = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
            using var searcher = new ManagementObjectSearcher(query);
            using var managementObjs = searcher.Get();

            long totalMemory = 0;
            long usedMemory = 0;

            foreach (ManagementObject mo in managementObjs)
            {
                using (mo)
                {
                    var totalPhysicalMemoryInKB = Convert.ToInt64(mo["TotalVisibleMemorySize"]);
                    totalMemory += totalPhysicalMemoryInKB;
                    usedMemory += totalPhysicalMemoryInKB - Convert.ToInt64(mo["FreePhysicalMemory"]);
                }
            }

            // Both sizes are in KB, so the units cancel: 16,000,000 total and 12,000,000 used
            // gives 75. Multiplying before dividing keeps precision, the cast truncates, and a
            // zero total yields 0 instead of dividing by zero.
            var percentInUse = totalMemory == 0 ? 0 : (int)(usedMemory * 100L / totalMemory);

            foreach (ILvSession session in sessions)
            {
                session.Notify(TID, percentInUse);
            }
        }


        public override void Stop()
        {
            Log.D(TAG, "Stop");
        }
    }
}
