using DataStore.Utils;
using System.Collections.Generic;
using System.Diagnostics;
using XSightService.LiveView.Exceptions;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;

namespace XSightService.LiveView.Monitors
{
    public class CpuMonitor : BaseMonitor
    {
        private const string TAG = "CpuMonitor";

        public const int TID = 1;

        private PerformanceCounter perfCounter;
        private bool isFailedToCollect = false;

        public override void Start(INotify session)
        {
            Log.D(TAG, "Start");
            try
            {
                perfCounter = new PerformanceCounter("Processor Information", "% Processor Utility", "_Total");
                // The first NextValue of this counter type returns 0, so Start takes a priming
                // sample and later Collect calls get a real rate.
                cpuUsage = (int)perfCounter.NextValue();
               
            }
            catch (System.InvalidOperationException) 
            {
                // Once Start fails, cpuUsage stays null and every Collect reports LvError(2).
                isFailedToCollect = true;
                Log.E(TAG, "Cpu monitor registry is not updated");
            } 
            catch (System.UnauthorizedAccessException)
            {
                isFailedToCollect = true;
                Log.E(TAG, "Access denied to collect CPU values");
            }
        }

        private int? cpuUsage = null;

        public override void Collect(Dictionary<int, ILvSession>.ValueCollection sessions)
        {
            if (!isFailedToCollect)
            {
                cpuUsage = (int)perfCounter.NextValue();
                // Processor Utility can exceed 100 when the CPU runs above base frequency, so the
                // value is capped at 100.
                cpuUsage = cpuUsage > 100 && cpuUsage != null ? 100 : cpuUsage;
            }
                
            foreach (ILvSession session in sessions)
            {
                if (cpuUsage.HasValue)
                    session.Notify(TID, cpuUsage);
                else
                    session.Notify(TID, new LvError(LvError.ERROR_FAILED_TO_COLLECT));
            }
        }

        public override void Stop()
        {
            Log.D(TAG, "Stop");
            perfCounter?.Dispose();
        }

    }

}
