/*
 * Records only the collection time of a device-drop event, with Id left at 0.
 */
using DataStore.Interfaces;

namespace DataStore.CollectorRaws
{
    public class DeviceDropRaw : ITableRaw, ICollectorRaw
    {
        public int Id { get; set; }

        public long time { get; set; }

        public DeviceDropRaw(long time)
        {
            this.time = time;
        }
    }
}
