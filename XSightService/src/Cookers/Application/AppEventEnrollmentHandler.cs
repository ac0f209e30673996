/*
 * Passes one shared storage map to every app-change handler it cooks, so later handlers see the
 * storage values that earlier handlers recorded.
 */
using System.Collections.Generic;
using XSightService.Cookers.Models;

namespace XSightService.Cookers.Application
{
    public class AppEventEnrollmentHandler
    {
        public readonly Dictionary<string, long> lastAppStorageMap = new();

        public IEnumerable<AppEvent> Cook(BaseAppChangeHandler appChangeHandler)
        {
            return appChangeHandler.Cook(lastAppStorageMap);
        }
    }
}
