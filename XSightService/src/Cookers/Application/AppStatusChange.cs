/*
 * Turns status-change rows in the period into install, uninstall or update events for non-system
 * apps and for system apps flagged in the exception table. Rows whose type resolves to NONE are
 * dropped. The rest are keyed by app id, so the last qualifying row per app wins, and their
 * storage is written to the shared map.
 */
using System.Collections.Generic;
using System.Linq;
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSightService.Cookers.Application
{
    public class AppStatusChange : BaseAppChangeHandler
    {
        public AppStatusChange(TimePeriod timePeriod) : base(timePeriod)
        {
        }

        override public List<AppEvent> Cook(Dictionary<string, long> lastAppStorageMap)
        {
            var appStatusChanges = GetAppsStatusChangeRaws();
            foreach (var app in appStatusChanges)
            {
                appEvent = GetAppEventData(app, AppUtils.GetTotalStorage(app));
                if (!AppUtils.IsSystemApp(app) || AppUtils.IsAppInExceptionRaws(app))
                {
                    ProcessAppEventType(app, lastAppStorageMap);
                }
            };
            return appEventsMap.Values.ToList();
        }

        private void ProcessAppEventType(DataStore.CollectorRaws.AppsStatusChangeRaw app, Dictionary<string, long> lastAppStorageMap)
        {
            int eventType = AppUtils.GetAppEventType(app);
            if (eventType != (int)AppStatus.NONE)
            {
                // Replaces the status of 1 that GetAppEventData always sets with the classified
                // type.
                appEvent.eventType = eventType;
                SetAppDatas(app, lastAppStorageMap);
            }
        }
    }
}
