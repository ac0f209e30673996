/*
 * Static helpers shared by the app handlers: system-app and exception checks, storage totals,
 * database reads, the storage threshold and classification of version changes. Each database read
 * opens and disposes its own context.
 */
using DataStore;
using DataStore.CollectorRaws;
using DataStore.CookerRaws;
using DataStore.Interfaces;
using System.Collections.Generic;
using System.Linq;
using XSightService.Configuration;
using XSightService.Configuration.Managers;
using XSightService.Utils;

namespace XSightService.Cookers.Application
{
    public class AppUtils
    {
        public const int APP_STORAGE_THRESHOLD_DEFAULT = 512;

        internal static bool IsSystemApp(AppsStatusChangeRaw app)
        {
            return app.isSystem == 1;
        }

        internal static bool IsSystemApp(InstalledAppRaw app)
        {
            return app.isSystem == 1;
        }

        internal static long GetTotalStorage(IAppStorageRaw appStorage)
        {
            return appStorage.appStorageUse + appStorage.dataStorageUse + appStorage.cacheStorageUse;
        }

        internal static bool IsAppInExceptionRaws(IAppDataRaw app)
        {
            var appExceptionRaws = GetAppExceptionRaws();
            // The exception table is reloaded from the database on every call, so once per app
            // checked. An app counts as an exception only if its send value is 1; an absent app
            // defaults to 0.
            return appExceptionRaws.GetValueOrDefault(app.appId, 0) == 1;
        }

        internal static bool IsAppInExceptionChangeRaws(IAppDataRaw app)
        {
            var appExceptionChangeRaws = GetAppExceptionChangeRaws();
            return appExceptionChangeRaws.GetValueOrDefault(app.appId, 0) == 1;
        }

        internal static IEnumerable<InstalledAppRaw> GetInstalledAppRaws()
        {
            using (XSightDbContext context = new())
            {
                return context.InstalledAppRaws.GetAll();
            }
        }

        internal static Dictionary<string, int> GetAppExceptionRaws()
        {
            using (XSightDbContext context = new())
            {
                // ToDictionary throws if two rows share a packageId; the same holds for the change
                // table and for packageName in the storage table.
                return context.AppExceptionRaws.GetAll().ToDictionary(x => x.packageId, x => x.send);
            }
        }

        internal static Dictionary<string, int> GetAppExceptionChangeRaws()
        {
            using (XSightDbContext context = new())
            {
                return context.AppExceptionChangeRaws.GetAll().ToDictionary(x => x.packageId, x => x.send);
            }
        }

        internal static Dictionary<string, long> GetLastAppStorageRaws()
        {
            using (XSightDbContext context = new())
            {
                return context.LastAppStorageRaws.GetAll().ToDictionary(x => x.packageName, x => x.appStorage);
            }
        }

        internal static int GetAppStorageThreshold()
        {
            // Falls back to 512 when the prof manager or its config is missing, or the value is
            // null. The result is in kilobytes and is scaled by AppStorageChange.
            return ConfigManagerFactory.GetInstance<AgentConfigManager>("prof")?.config?.appStorageChange
                ?? APP_STORAGE_THRESHOLD_DEFAULT;
        }

        /// <summary>
        /// A version string of "0" marks an absent version. Both "0" gives NONE, only new "0" gives
        /// UNINSTALL, only old "0" gives INSTALL, differing versions give UPDATE, and equal
        /// versions give NONE. For example, old "1.2" and new "1.3" is UPDATE.
        /// </summary>
        internal static int GetAppEventType(AppsStatusChangeRaw currentApp)
        {
            if (currentApp.oldVersion == "0" && currentApp.newVersion == "0")
            {
                return (int)AppStatus.NONE;
            }

            if (currentApp.newVersion == "0")
            {
                return (int)AppStatus.UNINSTALL;
            }

            if (currentApp.oldVersion == "0")
            {
                return (int)AppStatus.INSTALL;
            }

            if (currentApp.oldVersion != currentApp.newVersion)
            {
                return (int)AppStatus.UPDATE;
            }

            return (int)AppStatus.NONE;
        }
    }
}
