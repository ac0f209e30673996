/*
 * Emits STORAGE events for installed apps whose latest storage sample in the period has moved by
 * at least the configured threshold from the last known value. An app qualifies when it is not a
 * system app or is flagged in the exception table, and only if it has a sample in the period. Each
 * reported app gets its new total written into the shared map, which becomes the next baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XSightService.Cookers.Models;
using XSightService.Utils;
using DataStore.Utils;

namespace XSightService.Cookers.Application
{
    public class AppStorageChange : BaseAppChangeHandler
    {
        readonly static private int KILO_BYTE = 1024;

        public AppStorageChange(TimePeriod timePeriod) : base(timePeriod)
        {
        }

        override public List<AppEvent> Cook(Dictionary<string, long> lastAppStorageMap)
        {
            // Falls back to persisted storage only when no handler recorded any. The loaded values
            // go into the caller's map, so they are saved again with the snapshot.
            if (lastAppStorageMap.Count == 0)
            {
                foreach (var (appId, storage) in AppUtils.GetLastAppStorageRaws()) lastAppStorageMap[appId] = storage;
            }
            // Removes duplicate rows, then keeps the first row per app id, so each app is checked
            // at most once.
            var installedApps = AppUtils.GetInstalledAppRaws()
                .Distinct()
                .GroupBy(x => x.appId)
                .Select(y => y.First())
                .ToList();

            var appsStorage = GetAppStorageUseRaws();
            foreach (var app in installedApps)
            {
                if (!AppUtils.IsSystemApp(app) || AppUtils.IsAppInExceptionRaws(app))
                {
                    if (appsStorage.ContainsKey(app.appId))
                    {
                        ProcessStorageApp(appsStorage, app, lastAppStorageMap);
                    }
                }
            }

            return appEventsMap.Values.ToList();
        }
        private void ProcessStorageApp(Dictionary<string, DataStore.CollectorRaws.AppStorageUseRaw> appsStorage, DataStore.CollectorRaws.InstalledAppRaw app, Dictionary<string, long> lastAppStorageMap)
        {
            // The configured value is multiplied by 1024, so the default 512 becomes 524288 in
            // storage units.
            long threshold = AppUtils.GetAppStorageThreshold() * KILO_BYTE;
            var appStorage = appsStorage[app.appId];
            // An app with no stored baseline is compared against 0, so any total at or above the
            // threshold is reported.
            long lastSavedStorage = lastAppStorageMap.GetValueOrDefault(app.appId, 0);
            long currentStorage = AppUtils.GetTotalStorage(appStorage);
            // Both growth and shrinkage count. With a threshold of 524288, going from 1000000 to
            // 1400000 (difference 400000) emits nothing, while going from 1000000 to 1600000 emits
            // an event.
            if (Math.Abs(lastSavedStorage - currentStorage) >= threshold)
            {
                appEvent = GetAppEventData(app, AppStatus.STORAGE, currentStorage);
                SetAppDatas(app, lastAppStorageMap);
            }
        }
    }
}
