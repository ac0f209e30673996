using DataStore.CollectorRaws;
using System;
using XSightService.Configuration;
using XSightService.Configuration.Managers;
using XSightService.Managers;
using XSightService.Messengers.models;
using XSightService.Utils.DeviceDropUtils;

namespace XSightService.LiveView.Monitors.EventMonitors
{
    public class DeviceDropMonitor : IEventMonitor
    {
        private int count;

        private static int deviceDropThreshold { get => ConfigManagerFactory.GetInstance<LvConfigManager>("lvCfg").config.deviceDrop; }

        public void Start()
        {
            DeviceDropReportReceiver.instance.StartReceiver(OnDeviceDrop);
            // The count restarts from zero each time the monitor starts.
            count = 0;
        }

        private void OnDeviceDrop(object sender, DeviceDropRaw deviceDropRaw)
        {
            // The alert fires on the drop after the count reaches the threshold: with a threshold
            // of 3, the fourth drop posts and resets. A threshold lowered below the count fires on
            // the next drop.
            if(count >= deviceDropThreshold)
            {
                EventBus.Post(new LvEventMessage("Device Drop"));
                count = 0;
            }
            else
            {
                count++;
            }
        }
        
        public void Stop()
        {
            DeviceDropReportReceiver.instance.StopReceiver(OnDeviceDrop);
        }
    }
}
