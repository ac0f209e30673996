/*
 * Posts a "Battery Drop" event when the battery falls by at least the configured amount within the
 * last hour. Each report from BatteryReportReceiver is buffered. A check runs only when a reading
 * is lower than the one before and the one-hour quiet period after an alert has passed. The check
 * prunes readings older than an hour and sums the falls. An alert clears the buffer and holds off
 * further checks for an hour, while Start and Stop attach and detach the handler.
 */
using DataStore.CollectorRaws;
using System;
using System.Collections.Generic;
using XSightService.Configuration;
using XSightService.Configuration.Managers;
using XSightService.Managers;
using XSightService.Messengers.models;
using XSightService.Utils;
using XSightService.Utils.BatteryUtils;

namespace XSightService.LiveView.Monitors.EventMonitors
{
    public class BatteryDropMonitor : IEventMonitor
    {
        /// <summary>
        /// -1 means no reading yet, so the first report, with any non-negative level, cannot
        /// trigger a check.
        /// </summary>
        private int prevBatteryLevel = -1;
        /// <summary>
        /// -1 lets checks run at once until the first alert sets a time an hour ahead.
        /// </summary>
        private long nextEventTime = -1;
        private readonly List<BatteryRaw> batteryRaws = new List<BatteryRaw>();

        private static int batteryDropThreshold { get => ConfigManagerFactory.GetInstance<LvConfigManager>("lvCfg").config.batteryDrop; }

        public void Start()
        {
            BatteryReportReceiver.instance.StartReceiver(OnBatteryStatusChange);
        }

        private static long OneHourBefore()
        {
            return Util.GetCurrentTimeMillis - Util.GetMillisFromHour(1);
        }

        private void OnBatteryStatusChange(object sender, BatteryRaw batteryRaw)
        {
            batteryRaws.Add(batteryRaw);
            if (prevBatteryLevel > batteryRaw.level && Util.GetCurrentTimeMillis > nextEventTime)
                CheckBatteryDrop();

            prevBatteryLevel = batteryRaw.level;
        }

        private void CheckBatteryDrop()
        {
            int gap = 0;
            int prevLevel = 0;

            // Old readings are pruned only here, so the buffer keeps growing between falls in
            // level.
            batteryRaws.RemoveAll(it => it.time <= OneHourBefore());

            // Sums decreases only, ignoring rises: 80, 78, 79, 75 gives 2 + 4 = 6. The first
            // reading never adds because prevLevel starts at 0.
            foreach (BatteryRaw it in batteryRaws)
            {
                if (prevLevel > it.level)
                {
                    gap += prevLevel - it.level;
                }
                prevLevel = it.level;
            }

            if (gap >= batteryDropThreshold)
                PublishDrop();
        }

        private void PublishDrop()
        {
            EventBus.Post(new LvEventMessage("Battery Drop"));
            nextEventTime = Util.GetCurrentTimeMillis + Util.GetMillisFromHour(1);
            
            // Clearing keeps the readings behind this alert from counting toward the next one.
            batteryRaws.Clear();
        }
        public void Stop()
        {
            BatteryReportReceiver.instance.StopReceiver(OnBatteryStatusChange);
        }
    }
}
