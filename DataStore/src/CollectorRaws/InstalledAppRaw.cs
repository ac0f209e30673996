/*
 * Describes an installed app: its identity, version, system and browser flags, title and storage
 * figures. Unlike the collector rows, it has no time and does not implement ICollectorRaw, so it
 * is a snapshot rather than a timed sample. Its key and Id both come from executablePath, not
 * appId.
 */
using DataStore.Interfaces;
using DataStore.Utils;
using System.ComponentModel.DataAnnotations;

namespace DataStore.CollectorRaws
{
    /// <summary>
    /// It implements IAppStorageRaw, but code using that interface sees only the app, data and
    /// cache figures. externalStorageUse is reachable only through this type.
    /// </summary>
    public class InstalledAppRaw : ITableRaw, IAppDataRaw, IAppStorageRaw
    {
        public int Id { get; set; }
        public string appId { get; init; }
        /// <summary>
        /// The key is executablePath, so two entries sharing an appId but installed at different
        /// paths remain separate rows.
        /// </summary>
        [Key]
        public string executablePath { get; set; }
        public string appName { get; set; }
        public int isStoreApp { get; set; }
        public string version { get; set; }
        public int isSystem { get; set; }
        public int isBrowser { get; set; }
        public string title { get; set; }
        public long appStorageUse { get; set; }
        public long dataStorageUse { get; set; }
        public long cacheStorageUse { get; set; }
        public long externalStorageUse { get; set; }

        public InstalledAppRaw(string appId, string executablePath, string appName, int isStoreApp, string version, int isSystem, int isBrowser, string title, long appStorageUse, long dataStorageUse, long cacheStorageUse, long externalStorageUse)
        {
            // Hashed from executablePath to stay consistent with the Key attribute. It is computed
            // first, and the remaining assignments then run in an order that does not matter.
            Id = MiscUtils.GetHashCode(executablePath);
            this.appId = appId;
            this.executablePath = executablePath;
            this.appName = appName;
            this.appStorageUse = appStorageUse;
            this.cacheStorageUse = cacheStorageUse;
            this.dataStorageUse = dataStorageUse;
            this.externalStorageUse = externalStorageUse;
            this.isBrowser = isBrowser;
            this.isStoreApp = isStoreApp;
            this.isSystem = isSystem;
            this.title = title;
            this.version = version;
        }
    }
}
