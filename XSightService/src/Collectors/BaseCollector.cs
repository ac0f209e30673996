using DataStore;
using DataStore.Interfaces;
using Microsoft.EntityFrameworkCore;
using XSightService.Utils;

namespace XSightService.Collectors;

/// <summary>
/// A collector writes one kind of raw row. Start and Stop attach and detach its sources, Collect
/// writes the rows of a collection window and Clear deletes the rows of a window.
/// </summary>
public abstract class BaseCollector
{
    public abstract string GetName();
    public abstract void Start();
    public abstract void Stop();
    public abstract void Collect(TimePeriod period);
    public abstract void Clear(TimePeriod period);

    /// <summary>
    /// Returns null for a name with no collector, so callers must check. Each call builds a new
    /// instance.
    /// </summary>
    public static BaseCollector? GetCollector(string name) =>
        name switch
        {
            BatteryCollector.NAME => new BatteryCollector(),
            StorageUsageCollector.NAME => new StorageUsageCollector(),
            SignalStrengthCollector.NAME => new SignalStrengthCollector(),
            LocationCollector.NAME => new LocationCollector(),
            InstalledAppCollector.NAME => new InstalledAppCollector(),
            ForegroundAppCollector.NAME => new ForegroundAppCollector(),
            AppDataUsageCollector.NAME => new AppDataUsageCollector(),
            SmartBatteryCollector.NAME => new SmartBatteryCollector(),
            DeviceDropCollector.NAME => new DeviceDropCollector(),
            RamUsageCollector.NAME => new RamUsageCollector(),
            _ => null
        };

    /// <summary>
    /// Rows reported between collections, held until the collection of their window writes them.
    /// </summary>
    protected class PendingRaws<T> where T : class, ITableRaw, ICollectorRaw
    {
        private readonly List<T> raws = new();
        private readonly Func<XSightDbContext, DbSet<T>> table;

        public PendingRaws(Func<XSightDbContext, DbSet<T>> table)
        {
            this.table = table;
        }

        public void Add(T raw)
        {
            lock (raws)
            {
                raws.Add(raw);
            }
        }

        /// <summary>
        /// Writes and forgets the held rows up to the given time.
        /// </summary>
        public void Write(long endTime)
        {
            lock (raws)
            {
                var toWrite = raws.Where(it => it.time <= endTime).ToList();
                if (toWrite.Count == 0) return;
                using var db = new XSightDbContext();
                table(db).Insert(toWrite);
                raws.RemoveAll(it => it.time <= endTime);
            }
        }

        public void Clear(TimePeriod period)
        {
            lock (raws)
            {
                raws.RemoveAll(it => it.time > period.startTime && it.time <= period.endTime);
            }
            using var db = new XSightDbContext();
            table(db).DeleteByTime(period.startTime, period.endTime);
        }
    }
}
