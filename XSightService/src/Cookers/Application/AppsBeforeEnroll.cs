/*
 * Builds the first-cook baseline. Each installed non-system or exception-flagged app becomes an
 * ENROLL event stamped with the period start and carrying its total storage. That storage is also
 * written to the shared map as the starting value for later storage comparisons. Two placeholder
 * ENROLL events are appended: one named unknown, and one named system with its system flag set.
 */
using System.Collections.Generic;
using System.Linq;
using DataStore.Utils;
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSightService.Cookers.Application
{
    public class AppsBeforeEnroll : BaseAppChangeHandler
    {
        private const string TAG = "AppEventSubCooker";

        public AppsBeforeEnroll(TimePeriod timePeriod) : base(timePeriod)
        {
        }

        override public List<AppEvent> Cook(Dictionary<string, long> lastAppStorageMap)
        {
            Log.D(TAG, "CookAppsBeforeEnroll");
            // Collects into its own list instead of the inherited event map, so duplicates are
            // prevented only by the per-app grouping below.
            List<AppEvent> appEventList = new();
            var installedApps = AppUtils.GetInstalledAppRaws()
                .Distinct()
                .GroupBy(x => x.appId)
                .Select(y => y.First())
                .ToList();

            foreach (var app in installedApps)
            {
                if (!AppUtils.IsSystemApp(app) || AppUtils.IsAppInExceptionRaws(app))
                {
                    long appStorage = AppUtils.GetTotalStorage(app);
                    appEventList.Add(GetAppEventData(app, AppStatus.ENROLL, appStorage));
                    lastAppStorageMap[app.appId] = appStorage;
                }
            }
            AddDummyAppEventDataToList(appEventList);
            return appEventList;
        }

        private void AddDummyAppEventDataToList(List<AppEvent> appEventList)
        {
            // Both placeholders have zero storage and the period start as their time, and they are
            // not added to the shared storage map.
            AppEvent unknownApp = new AppEvent(
                "unknown",
                "unknown",
                0,
                "unknown", 
                timePeriod.startTime,
                (int)AppStatus.ENROLL,
                false,
                false,
                0);

            AppEvent systemDummyApp = new AppEvent(
                "system", 
                "system",
                0, 
                "system", 
                timePeriod.startTime, 
                (int)AppStatus.ENROLL, 
                true, 
                false, 
                0);

            appEventList.Add(unknownApp);
            appEventList.Add(systemDummyApp);
        }
    }
}
