/*
 * Records how much storage one app uses at a collection time, split into app, data, cache and
 * external figures. Unlike the sampled rows, its Id is computed from appId in the constructor, so
 * the row's identity follows the app rather than the sample.
 */
using DataStore.Interfaces;
using DataStore.Utils;
using System.ComponentModel.DataAnnotations;

namespace DataStore.CollectorRaws
{
    public class AppStorageUseRaw : ITableRaw, ICollectorRaw, IAppDataRaw, IAppStorageRaw
    {
        public int Id { get; set; }
        public long time { get; set; }
        /// <summary>
        /// Marked as the data-annotations key, so appId identifies the row for code that reads
        /// these attributes.
        /// </summary>
        [Key]
        public string appId { get; init; }
        public string appName { get; set; }
        public int isStoreApp { get; set; }
        public long appStorageUse { get; set; }
        public long dataStorageUse { get; set; }
        public long cacheStorageUse { get; set; }
        public long externalStorageUse { get; set; }

        public AppStorageUseRaw(long time, string appId, string appName, int isStoreApp, long appStorageUse, long dataStorageUse, long cacheStorageUse, long externalStorageUse)
        {
            // Id comes from MiscUtils.GetHashCode over appId, and it is computed before the other
            // properties are assigned.
            Id = MiscUtils.GetHashCode(appId);
            this.time = time;
            this.appId = appId;
            this.appName = appName;
            this.isStoreApp = isStoreApp;
            this.appStorageUse = appStorageUse;
            this.dataStorageUse = dataStorageUse;
            this.cacheStorageUse = cacheStorageUse;
            this.externalStorageUse = externalStorageUse;
        }
    }
}
