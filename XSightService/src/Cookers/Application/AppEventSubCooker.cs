/*
 * Produces the app events for one time period. On the first cook it reports each qualifying
 * installed app as enrolled. Otherwise it runs the exception, status and storage handlers in that
 * order through one enrollment handler and concatenates their results. The last-storage map those
 * handlers fill lives in the enrollment handler, and GetLastAppStorageRaws turns it into rows, so
 * the map holds this period's values only after GetAggregate has run.
 */
using System.Collections.Generic;
using System.Linq;
using DataStore.Utils;
using XSightService.Cookers.Models;
using XSightService.Utils;

namespace XSightService.Cookers.Application
{
    public class AppEventSubCooker : ISubCooker<IEnumerable<AppEvent>>
    {
        private const string TAG = "AppEventSubCooker";
        public const string NAME = "app_event_subcooker";

        private readonly TimePeriod timePeriod;
        private readonly bool isFirstCook;
        private readonly AppEventEnrollmentHandler appEventEnrollmentHandler = new AppEventEnrollmentHandler();

        public AppEventSubCooker(TimePeriod timePeriod, bool isFirstCook)
        {
            this.timePeriod = timePeriod;
            this.isFirstCook = isFirstCook;
        }

        public IEnumerable<AppEvent> GetAggregate()
        {
            Log.D(TAG, "start app event cooking");
            if (isFirstCook)
            {
                return appEventEnrollmentHandler.Cook(new AppsBeforeEnroll(timePeriod));
            }
            List<AppEvent> appEventList = new List<AppEvent>();
            // Each handler is a fresh instance with its own event map, so the same app can appear
            // once per handler, up to three times in the combined list.
            appEventList.AddRange(appEventEnrollmentHandler.Cook(new AppExceptionChange(timePeriod)));
            appEventList.AddRange(appEventEnrollmentHandler.Cook(new AppStatusChange(timePeriod)));
            appEventList.AddRange(appEventEnrollmentHandler.Cook(new AppStorageChange(timePeriod)));

            return appEventList;
        }

        public IEnumerable<DataStore.CookerRaws.LastAppStorageRaw> GetLastAppStorageRaws()
        {
            // ToList snapshots the map, so later changes to it do not alter the returned rows.
            return appEventEnrollmentHandler.lastAppStorageMap.Select(it => new DataStore.CookerRaws.LastAppStorageRaw(it.Key, it.Value)).ToList();
        }
    }
}
