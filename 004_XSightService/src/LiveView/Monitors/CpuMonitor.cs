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
                frequency = (int)perfCounter.NextValue();
               
            }
            catch (System.InvalidOperationException) 
            {
                // Once Start fails, frequency stays null and every Collect reports LvError(2).
                isFailedToCollect = true;
                Log.E(TAG, "Cpu monitor registry is not updated");
            } 
            catch (System.UnauthorizedAccessException)
            {
                isFailedToCollect = true;
                Log.E(TAG, "Access denied to collect CPU values");
            }
        }

        private int? frequency = null;

        public override void Collect(Dictionary<int, ILvSession>.ValueCollection sessions)
        {
            if (!isFailedToCollect)
            {
                frequency = (int)perfCounter.NextValue();
                // Processor Utility can exceed 100 when the CPU runs above base frequency, so the
                // value is capped at 100.
                frequency = frequency > 100 && frequency != null ? 100 : frequency;
            }
                
            foreach (ILvSession session in sessions)
            {
                if (frequency.HasValue)
                    session.Notify(TID, frequency);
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
