/*
 * Holds one battery reading: level, health, temperature and plugged state as integers, stamped
 * with its collection time. Id is left at 0.
 */
using DataStore.Interfaces;

namespace DataStore.CollectorRaws
{
    public class BatteryRaw : ITableRaw, ICollectorRaw
    {
        public int Id { get; set; }
        public long time { get; set; }
        public int level { get; set; }
        public int health { get; set; }
        public int temperature { get; set; }
        public int plugged { get; set; }

        /// <summary>
        /// Copies each argument unchanged. It applies no range or unit conversion to level or
        /// temperature.
        /// </summary>
        public BatteryRaw(long time, int level, int health, int temperature, int plugged)
        {
            this.time = time;
            this.level = level;
            this.health = health;
            this.temperature = temperature;
            this.plugged = plugged;
        }
    }
}
