/*
 * Extension methods over Entity Framework Core sets for the settings table, time-stamped collector
 * rows, app rows and installed apps. Reads use AsNoTracking and return detached copies. Put and
 * InsertOrReplace change tracked entities, and Add/AddRange only queue rows, so those writes reach
 * the database when the context saves. Deletes use ExecuteDelete, which runs at once and bypasses
 * the change tracker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DataStore.CollectorRaws;
using DataStore.CookerRaws;
using DataStore.GlobalSettingsRaws;
using DataStore.Interfaces;
using DataStore.Utils;
using Microsoft.EntityFrameworkCore;

namespace DataStore
{
    public static class DbSetExtension
    {
        #region Queries

        /// <summary>
        /// Loads every settings row into memory and matches the key there. A missing key yields
        /// defaultValue through a placeholder row, and duplicate keys make SingleOrDefault throw.
        /// </summary>
        public static String Get(this IQueryable<GlobalSettingsRaw> t, String key, String defaultValue = null) =>
            t.AsNoTracking().AsEnumerable().SingleOrDefault(x => x.Key == key, new GlobalSettingsRaw(key, defaultValue)).Value;

        #endregion

        #region Commands

        /// <summary>
        /// Reads through the tracker, so assigning Value on a found row is saved with the context.
        /// A new key is queued via Add.
        /// </summary>
        public static void Put(this DbSet<GlobalSettingsRaw> t, String key, String value)
        {
            var e = t.AsEnumerable().SingleOrDefault(x => x.Key == key);

            if (e == null)
                Add(t, new GlobalSettingsRaw(key, value));
            else
                e.Value = value;
        }

        #endregion
        
        #region Queries

        public static IEnumerable<T> GetAll<T>(this IQueryable<T> t) where T : class, ITableRaw =>
            t.AsNoTracking().ToList();

        /// <summary>
        /// Half-open range: with start 10 and end 20, a row at time 20 is returned and a row at
        /// time 10 is not. DeleteByTime uses the same bounds.
        /// </summary>
        public static IEnumerable<T> GetByTime<T>(this IQueryable<T> t, Int64 startTime, Int64 endTime) where T : class, ICollectorRaw =>
            t.AsNoTracking().Where(x => x.time > startTime && x.time <= endTime).ToList();

        /// <summary>
        /// Returns the newest row strictly earlier than time, or null when none exists.
        /// </summary>
        public static T GetRawBefore<T>(this IQueryable<T> t, Int64 time) where T : class, ICollectorRaw
        {
            var d = t.AsNoTracking().Where(x => x.time < time).OrderByDescending(x => x.time).Take(1)
                .ToList();

            return d.Count != 0 ? d[0] : null;
        }

        /// <summary>
        /// Times are integers, so time 5 becomes x.time &lt; 6, which also admits a row at exactly
        /// 5.
        /// </summary>
        public static T GetRawBeforeOrAt<T>(this IQueryable<T> t, Int64 time) where T : class, ICollectorRaw =>
            t.GetRawBefore(time + 1L);

        /// <summary>
        /// ExecuteDelete issues a bulk DELETE at once, without SaveChanges. The Any check skips it
        /// on an empty table.
        /// </summary>
        public static void DeleteAll<T>(this DbSet<T> t) where T : class, ITableRaw
        {
            if (!t.Any())
                return;

            t.ExecuteDelete();
        }

        public static void DeleteByTime<T>(this DbSet<T> t, Int64 startTime, Int64 endTime) where T : class, ICollectorRaw =>
            t.Where(x => x.time > startTime && x.time <= endTime).ExecuteDelete();

        /// <summary>
        /// Runs one DELETE per id, so an empty list deletes nothing.
        /// </summary>
        public static void DeleteByAppId<T>(this DbSet<T> t, IEnumerable<String> appIds) where T : class, IAppDataRaw
        {
            foreach (var id in appIds)
                t.Where(x => x.appId == id).ExecuteDelete();
        }

        public static void DeleteByExecutablePath(this DbSet<InstalledAppRaw> t, IEnumerable<String> executablePaths)
        {
            foreach (var path in executablePaths)
                t.Where(x => x.executablePath == path).ExecuteDelete();
        }
        #endregion
        
        #region Commands

        /// <summary>
        /// Reflects over dest's runtime type and assigns each public property from src, Id
        /// included. Every such property needs a setter, and values are assigned as returned, not
        /// cloned.
        /// </summary>
        internal static void DeepCopyProperties<T>(
            ref T dest, T src) where T : class, ITableRaw
        {
            foreach (var prop in dest.GetType().GetProperties() )
                prop.SetValue(dest, prop.GetValue(src));
        }

        /// <summary>
        /// Scans the whole table for a row with the same Id. A tracked match is overwritten in
        /// place so the tracker records the change; otherwise data is queued as new.
        /// </summary>
        public static void InsertOrReplace<T>(
            this DbSet<T> t,
            T data) where T : class, ITableRaw
        {
            var existingData = t.AsEnumerable().SingleOrDefault(x => x.Id == data.Id);

            if (existingData == null) 
                Add(t, data);
            else
                DeepCopyProperties(ref existingData, data);
        }

        public static void InsertOrReplace<T>(this DbSet<T> t, IEnumerable<T> datas) where T : class, ITableRaw
        {
            foreach (var data in datas)
                t.InsertOrReplace(data);
        }

        public static void Insert<T>(this DbSet<T> t, T data) where T : class, ITableRaw =>
            Add(t, data);

        public static void Insert<T>(this DbSet<T> t, IEnumerable<T> datas) where T : class, ITableRaw =>
            AddRange(t, datas);

        /// <summary>
        /// Failures are logged and rethrown, so callers do not carry on as if the row were queued.
        /// </summary>
        private static void Add<T>(this DbSet<T> t, T data) where T : class, ITableRaw
        {
            try
            {
                t.Add(data);
            }
            catch (Exception e)
            {
                Log.Fatal(XSightDbContext.TAG, e, "Exception raised while executing Add");
                throw;
            }
        }
        
        private static void AddRange<T>(this DbSet<T> t, IEnumerable<T> datas) where T : class, ITableRaw
        {
            try
            {
                t.AddRange(datas);
            }
            catch (Exception e)
            {
                Log.Fatal(XSightDbContext.TAG, e, "Exception raised while executing AddRange");
                throw;
            }
        }

        #endregion
        
    }
}
