/*
 * Reports status-change rows in the period for system apps whose exception-change entry has send
 * set to 1. Each reported event is keyed by app id, so a later row for the same app replaces the
 * earlier one. Its storage becomes the app's latest known value in the shared map.
 */
using System.Collections.Generic;
using System.Linq;
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSightService.Cookers.Application
{
    class AppExceptionChange : BaseAppChangeHandler
    {
        public AppExceptionChange(TimePeriod timePeriod) : base(timePeriod)
        {
        }

        override public List<AppEvent> Cook(Dictionary<string, long> lastAppStorageMap)
        {
            var appStatusChanges = GetAppsStatusChangeRaws();
            foreach (var app in appStatusChanges)
            {
                // The event is built before the filter because SetAppDatas reads it from the
                // shared appEvent field.
                appEvent = GetAppEventData(app, AppUtils.GetTotalStorage(app));
                if (AppUtils.IsSystemApp(app) && AppUtils.IsAppInExceptionChangeRaws(app))
                {
                    SetAppDatas(app, lastAppStorageMap);

                }
            };
            return appEventsMap.Values.ToList();
        }
    }
}
