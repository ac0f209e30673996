/*
 * Reports the combined used space of all ready fixed drives as a whole percentage to every
 * live-view session under topic id 8 on each Collect. Start and Stop only log.
 */
using DataStore.Utils;
using System.Collections.Generic;
using System.IO;
using XSightService.LiveView.Interfaces;

namespace XSightService.LiveView.Monitors
{
    public class UsedStorageMonitor : BaseMonitor
    {
        private const string TAG = "UsedStorageMonitor";
        public const int TID = 8;

        public override void Start(INotify session)
        {
            Log.D(TAG, "Start");
        }

        public override void Collect(Dictionary<int, ILvSession>.ValueCollection sessions)
        {
            Log.D(TAG, "Collect");
            var drives = DriveInfo.GetDrives();
            long totalSize = 0;
            long usedStorage = 0;

            foreach (DriveInfo drive in drives)
            {
                // Reading sizes of a drive that is not ready throws, and non-fixed drives such as
                // removable or network ones are kept out of the totals.
                if (!drive.IsReady || drive.DriveType is not DriveType.Fixed) continue;
                var totalSpace = drive.TotalSize;
                totalSize += totalSpace;
                usedStorage += totalSpace - drive.TotalFreeSpace;
            }

            // 300 GB used out of 1000 GB gives 30, and with no qualifying drive the result is 0.
            var percentInUsage = totalSize > 0 ? (int)(usedStorage * 100L / totalSize) : 0;

            foreach (ILvSession session in sessions)
            {
                session.Notify(TID, percentInUsage);
            }
        }


        public override void Stop()
        {
            Log.D(TAG, "Stop");
        }
    }
}
