/*
 * Base for the app-change handlers: it holds the period, an event map keyed by app id, and a
 * scratch appEvent field. A subclass builds an event into appEvent and then calls SetAppDatas.
 * That call stores the event in the map and writes its storage to the caller's map, and Cook
 * returns the map's values.
 */
using DataStore;
using DataStore.CollectorRaws;
using DataStore.Interfaces;
using System.Collections.Generic;
using System.Linq;
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSightService.Cookers.Application
{
    public abstract class BaseAppChangeHandler
    {
        /// <summary>
        /// Keyed by app id, so one handler reports at most one event per app; a later SetAppDatas
        /// for the same app overwrites the earlier event.
        /// </summary>
        protected readonly Dictionary<string, AppEvent> appEventsMap = new();
        protected readonly TimePeriod timePeriod;
        /// <summary>
        /// Must be assigned before SetAppDatas is called, since that method dereferences it.
        /// </summary>
        protected AppEvent? appEvent;

        protected BaseAppChangeHandler(TimePeriod timePeriod)
        {
            this.timePeriod = timePeriod;
        }
        public abstract List<AppEvent> Cook(Dictionary<string, long> lastAppStorageMap);
        internal protected List<AppsStatusChangeRaw> GetAppsStatusChangeRaws()
        {
            using (XSightDbContext context = new())
            {
                return context.AppsStatusChangeRaws.GetByTime(timePeriod.startTime, timePeriod.endTime).ToList();
            }
        }

        internal protected Dictionary<string, AppStorageUseRaw> GetAppStorageUseRaws()
        {
            using XSightDbContext context = new();
            // Groups the samples in the period by app id and keeps the last sample of each group,
            // in the order GetByTime returns them.
            return context.AppStorageUseRaws.GetByTime(timePeriod.startTime, timePeriod.endTime)
                       .GroupBy(x => x.appId)
                       .ToDictionary(x => x.Key, x => x.Last());
        }

        internal protected void SetAppDatas(IAppDataRaw app, Dictionary<string, long> lastAppStorageMap)
        {
            appEventsMap[app.appId] = appEvent;
            // The storage written here becomes the baseline that AppStorageChange compares against
            // and that is persisted with the snapshot.
            lastAppStorageMap[app.appId] = appEvent.appStorage;
        }

        internal protected AppEvent GetAppEventData(InstalledAppRaw app, AppStatus appStatus, long currentAppStorage)
        {
            // Stamps the event with the period start, not the row's own time.
            return new AppEvent(
                app.appId,
                app.appName,
                0,
                app.version,
                timePeriod.startTime,
                (int)appStatus,
                app.isSystem == 1,
                app.isBrowser == 1,
                currentAppStorage
                );
        }

        internal static AppEvent GetAppEventData(AppsStatusChangeRaw app, long currentAppStorage)
        {
            // Uses the change row's own time and new version, with status 1 until a caller
            // overrides eventType.
            return new AppEvent(
                app.appId,
                app.appName,
                0,
                app.newVersion,
                app.time,
                1,
                app.isSystem == 1,
                app.isBrowser == 1,
                currentAppStorage
                );
        }
    }
}
