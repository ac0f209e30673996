/*
 * Maps collector tables in a SQLite database through EF Core, one DbSet per table, and opens a new
 * connection for each context instance. Disposing a context saves pending changes before EF and
 * the connection are released, so a using block both commits and closes.
 * DatabaseUtils.GetAllTables takes table names from the DbSet properties ending in "Raws", so
 * adding or renaming one here changes what WipeAllTables deletes.
 */
using System;
using Microsoft.Data.Sqlite;
using DataStore.CollectorRaws;
using DataStore.CookerRaws;
using DataStore.Constants;
using DataStore.GlobalSettingsRaws;
using Microsoft.EntityFrameworkCore;

namespace DataStore
{
    public sealed class XSightDbContext : DbContext
    {
        internal const String TAG = nameof(XSightDbContext);

        #region Collector
        public DbSet<AppDataUsageRaw> AppDataUsageRaws { get; private set; }
        public DbSet<AppExceptionChangeRaw> AppExceptionChangeRaws { get; private set; }
        public DbSet<AppExceptionRaw> AppExceptionRaws { get; private set; }
        public DbSet<AppStorageUseRaw> AppStorageUseRaws { get; private set; }
        public DbSet<AppsStatusChangeRaw> AppsStatusChangeRaws { get; private set; }
        public DbSet<BatteryRaw> BatteryRaws { get; private set; }
        public DbSet<DeviceDropRaw> DeviceDropRaws { get; private set; }
        public DbSet<ForegroundApplicationRaw> ForegroundApplicationRaws { get; private set; }
        public DbSet<GlobalSettingsRaw> GlobalSettingsRaws { get; private set; }
        public DbSet<ConfigRaw> ConfigRaws { get; private set; }
        public DbSet<InstalledAppRaw> InstalledAppRaws { get; private set; }
        public DbSet<LastAppStorageRaw> LastAppStorageRaws { get; private set; }
        public DbSet<LocationRaw> LocationRaws { get; private set; }
        public DbSet<RamUsageRaw> RamUsageRaws { get; private set; }
        public DbSet<SignalStrengthRaw> SignalStrengthRaws { get; private set; }
        public DbSet<SmartBatteryRaw> SmartBatteryRaws { get; private set; }
        public DbSet<StorageUsageRaw> StorageUsageRaws { get; private set; }
        #endregion

        /// <summary>
        /// EF Core is given this already-open connection and leaves it open, so Dispose must close
        /// it.
        /// </summary>
        private SqliteConnection? connection;
        
        /// <summary>
        /// Runs when EF first needs its options. The connection string comes only from the
        /// production constant, so every instance uses the same connection string.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            String cs = Constant.DATABASE_CONN_STR_PRODUCTION;
            connection = new SqliteConnection(cs);
            connection.Open();
            optionsBuilder.UseSqlite(connection).EnableDetailedErrors();
        }

        public override void Dispose()
        {
            // Pending changes are saved on every Dispose, so callers only need to dispose. Saving
            // must come before base.Dispose, and the connection closes after EF is done with it.
            try
            {
                // If saving throws, the finally block still disposes EF and closes the connection,
                // and the exception then leaves Dispose.
                SaveChanges();
            }
            finally
            {
                base.Dispose();
                connection?.Close();
            }
        }

    }
}
