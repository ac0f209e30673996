using DataStore.Utils;
using System.Collections.Generic;
using XSightService.LiveView.Exceptions;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Models;

namespace XSightService.LiveView.Monitors
{
    public abstract class BaseMonitor
    {
        protected INotify Session { get; set; }

        public abstract void Start(INotify session);

        public abstract void Collect(Dictionary<int, ILvSession>.ValueCollection sessions);

        public virtual void Collect(List<TopicIn> topicIns) {}

        public abstract void Stop();

        /// <summary>
        /// Maps a topic id to a fresh monitor instance on every call. An unknown id throws
        /// LvTopicNotFoundError.
        /// </summary>
        public static BaseMonitor Get(int index)
        {
            return index switch
            {
                LocationMonitor.TID => new LocationMonitor(),
                CpuMonitor.TID => new CpuMonitor(),
                UsedMemoryMonitor.TID => new UsedMemoryMonitor(),
                CellularSignalMonitor.TID => new CellularSignalMonitor(),
                WiFiSignalMonitor.TID => new WiFiSignalMonitor(),
                DeviceNameMonitor.TID => new DeviceNameMonitor(),
                DeviceIdMonitor.TID => new DeviceIdMonitor(),
                BatteryLevelMonitor.TID => new BatteryLevelMonitor(),
                UsedStorageMonitor.TID => new UsedStorageMonitor(),
                FlagMonitor.TID => new FlagMonitor(),
                EventMonitor.TID => new EventMonitor(),
                _ => throw new LvTopicNotFoundError(index),
            };
        }


        public static BaseMonitor Get(string type)
        {
            // "XTS" and "SNAP" create the same monitor type. Any other type throws
            // CustomDataSourceNotFoundError.
            return type switch
            {
                LvXtSocketMonitor.TYPE => new LvXtSocketMonitor(),
                LvXtSocketMonitor.TYPE_SNAP => new LvXtSocketMonitor(),
                LvJsonMonitor.TYPE => new LvJsonMonitor(),
                _ => throw new CustomDataSourceNotFoundError(type),
            };
        }
    }
}
