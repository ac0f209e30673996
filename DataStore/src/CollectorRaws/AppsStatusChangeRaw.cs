/*
 * Describes a change in an app's status, carrying both the old and new version strings along with
 * the app's flags, title and storage figures. Like AppStorageUseRaw, it takes its Id from appId
 * and marks appId as the key. As a result, identity follows the app and not the moment of change.
 */
using DataStore.Interfaces;
using DataStore.Utils;
using System.ComponentModel.DataAnnotations;

namespace DataStore.CollectorRaws
{
    public class AppsStatusChangeRaw : ITableRaw, ICollectorRaw, IAppDataRaw, IAppStorageRaw
    {
        public int Id { get; set; }
        public long time { get; set; }
        /// <summary>
        /// Key attribute on appId, while Id is a number derived from the same string.
        /// </summary>
        [Key]
        public string appId { get; init; }
        public string appName { get; set; }
        public int isStoreApp { get; set; }
        /// <summary>
        /// oldVersion and newVersion are stored exactly as given. The constructor does not compare
        /// them or check them for null.
        /// </summary>
        public string oldVersion { get; set; }
        public string newVersion { get; set; }
        public int isSystem { get; set; }
        public int isBrowser { get; set; }
        public string title { get; set; }
        public long appStorageUse { get; set; }
        public long dataStorageUse { get; set; }
        public long cacheStorageUse { get; set; }
        public long externalStorageUse { get; set; }

        public AppsStatusChangeRaw(long time, string appId, string appName, int isStoreApp, string oldVersion, string newVersion, int isSystem, int isBrowser, string title, long appStorageUse, long dataStorageUse, long cacheStorageUse, long externalStorageUse)
        {
            // Derived from appId through MiscUtils.GetHashCode, so it depends only on the app and
            // not on time or version.
            Id = MiscUtils.GetHashCode(appId);
            this.time = time;
            this.appId = appId;
            this.appName = appName;
            this.isStoreApp = isStoreApp;
            this.oldVersion = oldVersion;
            this.newVersion = newVersion;
            this.isSystem = isSystem;
            this.isBrowser = isBrowser;
            this.title = title;
            this.appStorageUse = appStorageUse;
            this.dataStorageUse = dataStorageUse;
            this.cacheStorageUse = cacheStorageUse;
            this.externalStorageUse = externalStorageUse;
        }
    }
}
