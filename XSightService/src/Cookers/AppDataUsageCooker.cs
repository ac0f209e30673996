/*
 * Builds per-app data-usage records for a period by merging two aggregates: network traffic per
 * app and connection type, and battery drain with foreground time and visit counts. Traffic is
 * merged first and sorted into three dictionaries: installed apps keyed by appId, plus a system
 * bucket and an unknown bucket keyed by converted connection type. Battery drains are merged
 * second, mostly into entries the traffic pass made. The exception and installed-app tables are
 * read once per cook and shared by both passes, and nothing is kept between cooks.
 */
using DataStore;
using Newtonsoft.Json;
using XSightService.Cookers.Battery;
using XSightService.Cookers.Models;
using XSightService.Cookers.Network;
using XSightService.Messengers.Messages;
using XSightService.Utils;
using DataStore.CookerRaws;
using DataStore.CollectorRaws;
using static DataStore.Utils.Log;
using static XSightService.Cookers.Models.ConnectionType;

namespace XSightService.Cookers {
    public class AppDataUsageCooker : BaseCooker {
        private const string TAG = "AppDataUsageCooker";
        private const string NAME = "app_data_usage_cooker";
        public const string INACTIVE_STATE = "inactive";

        public override List<string> requiredCollectors => new() {
            "battery_collector", "app_data_usage_collector",
            "installed_app_collector", "foreground_app_collector"
        };

        /// <summary>
        /// Loads both lookup tables in one short-lived database context. ToDictionary throws if the
        /// exception table repeats a packageId or the installed-app table repeats an
        /// executablePath. The installed-app map is keyed by executablePath, yet both update passes
        /// look it up with each record's packageName.
        /// </summary>
        private static (Dictionary<string, int>, Dictionary<string, InstalledAppRaw>) GetAppMaps() {
            using var db = new XSightDbContext();
            var appExceptionMap = db.AppExceptionRaws
                .GetAll()
                .ToDictionary(x => x.packageId, x => x.send);
            var installedAppMap = db.InstalledAppRaws
                .GetAll()
                .ToDictionary(x => x.executablePath);
            return (appExceptionMap, installedAppMap);
        }

        public override void Cook(TimePeriod timePeriod, bool isFirstCook, CookedDataMsg cookedDataMsg) {
            var appsDataUsages = new AppDataUsageSubCooker(timePeriod).GetAggregate();
            var batteryAppDrains = new BatteryAppDrainSubCooker(timePeriod).GetAggregate();
            var dataList = GetAppDataList(timePeriod, appsDataUsages, batteryAppDrains);
            // DistinctBy keeps only the first entry per package name and connection type, so each
            // connection type's "system" and "unknown" bucket is added. The log below shows the
            // list before this filter.
            cookedDataMsg.appDataList.AddRange(dataList.DistinctBy(app => (app.packageName, app.connectionTypeId)));
            D(TAG, "output: " + JsonConvert.SerializeObject(dataList));
        }

        private static bool IsValidPackageName(BatteryAppDrain raw) {
            return !string.IsNullOrWhiteSpace(raw.packageName) && raw.packageName != INACTIVE_STATE;
        }

        /// <summary>
        /// Output order is installed apps, then system buckets, then unknown buckets, so the
        /// DistinctBy in Cook keeps the earlier list's entry when keys collide.
        /// </summary>
        private static List<AppData> GetAppDataList(TimePeriod timePeriod,
            IEnumerable<AppUsageData> appsDataUsages, IEnumerable<BatteryAppDrain> batteryAppDrains) {
            var dataList = new List<AppData>();
            var appDict = new Dictionary<string, AppData>();
            var systemDic = new Dictionary<int, AppData>();
            var unknownDic = new Dictionary<int, AppData>();
            var (appExceptionMap, installedAppMap) = GetAppMaps();
            // Traffic is merged first because the drain pass only adds to unknown buckets that
            // already exist, and creates a system entry only when no system bucket exists; in the
            // other order, drains of unknown apps would be lost.
            UpdateAppDataUsage(appsDataUsages, systemDic, unknownDic, appDict, installedAppMap,
                appExceptionMap, timePeriod);
            UpdateBatteryAppDrains(batteryAppDrains, systemDic, installedAppMap, appExceptionMap,
                timePeriod, unknownDic, appDict);

            dataList.AddRange(appDict.Values);
            dataList.AddRange(systemDic.Values);
            dataList.AddRange(unknownDic.Values);
            return dataList;
        }

        private static void UpdateBatteryAppDrains(IEnumerable<BatteryAppDrain> batteryAppDrains,
            IDictionary<int, AppData> systemDic, IDictionary<string, InstalledAppRaw> installedAppMap,
            IDictionary<string, int> appExceptionMap, TimePeriod timePeriod,
            IDictionary<int, AppData> unknownDic, IDictionary<string, AppData> appDic) {
            foreach (var raw in batteryAppDrains) {
                if (!IsValidPackageName(raw)) continue;
                if (installedAppMap.TryGetValue(raw.packageName, out var installedApp)) {
                    // Only a system app whose exception entry has send 0 is added to the system
                    // bucket. All other installed apps are kept per appId.
                    if (installedApp.isSystem == 1 && AppCannotSendData(raw.packageName, appExceptionMap)) {
                        UpdateApp(systemDic, "system", raw, timePeriod, "system");
                    } else {
                        UpdateInstalledApp(appDic, installedApp.appId, raw, timePeriod);
                    }
                } else {
                    UpdateUnknownApp(unknownDic, "unknown", raw);
                }
            }
        }

        /// <summary>
        /// Every bucket here is named "unknown", so the drain goes to the first bucket enumerated.
        /// Unlike UpdateApp it never creates an entry, so with no unknown bucket from the traffic
        /// pass the drain is dropped.
        /// </summary>
        private static void UpdateUnknownApp(IDictionary<int, AppData> appDict, string packagename,
            BatteryAppDrain raw) {
            foreach (var (key, appMetadata) in appDict) {
                if (appMetadata.packageName != packagename) continue;
                var oldValue = appDict[key];
                UpdateAppData(oldValue, raw);
                return;
            }
        }

        /// <summary>
        /// Installed apps are summed per appId across all connection types, and the entry keeps the
        /// type of the first record. Example: Wifi upload 10 then MobileData upload 5 for one app
        /// give one entry with upload 15 and the Wifi type. Excluded system apps and apps not in
        /// installedAppMap are summed per converted connection type instead.
        /// </summary>
        private static void UpdateAppDataUsage(IEnumerable<AppUsageData> appsDataUsages,
            IDictionary<int, AppData> systemDic, IDictionary<int, AppData> unknownDic,
            IDictionary<string, AppData> appDic, IDictionary<string, InstalledAppRaw> installedAppMap,
            IDictionary<string, int> appExceptionMap, TimePeriod timePeriod) {
            foreach (var track in appsDataUsages) {
                if (installedAppMap.TryGetValue(track.packageName, out var appMetadata)) {
                    // A system app with no exception entry, or with send other than 0, is counted
                    // as a normal installed app.
                    if (appMetadata.isSystem == 1 && appExceptionMap.ContainsKey(track.packageName) &&
                        appExceptionMap[track.packageName] == 0) {
                        UpdateSystemBucket(systemDic, track, timePeriod.startTime);
                        continue;
                    }

                    if (appDic.TryGetValue(appMetadata.appId, out var value)) {
                        value.upload += track.upload;
                        value.download += track.download;
                        appDic[appMetadata.appId] = value;
                    } else {
                        appDic[appMetadata.appId] = GetAppData(appMetadata.appId, track, timePeriod.startTime);
                    }
                } else {
                    UpdateUnknownBucket(unknownDic, track, timePeriod.startTime);
                }
            }
        }

        /// <summary>
        /// packageName receives an appId here, the key the traffic pass uses. An existing entry has
        /// its foreground time, drain and visit count replaced, not added to, so if several drain
        /// records share an appId only the last remains.
        /// </summary>
        private static void UpdateInstalledApp(IDictionary<string, AppData> appDic, string packageName,
            BatteryAppDrain appRaw, TimePeriod timePeriod) {
            if (appDic.TryGetValue(packageName, out var value)) {
                value.foregroundTime = appRaw.foregroundTime;
                value.appDrain = appRaw.totalDrop;
                value.visitCount = appRaw.visitCount;
                appDic[packageName] = value;
            } else {
                appDic[packageName] = GetAppFore(packageName, timePeriod, appRaw);
            }
        }

        /// <summary>
        /// Any system bucket from the traffic pass matches. When none exists, a new entry goes
        /// under key -1, and later system drains find it and add to it.
        /// </summary>
        private static void UpdateApp(IDictionary<int, AppData> appDict, string packagename,
            BatteryAppDrain raw, TimePeriod timePeriod, string fallbackPackageName) {
            foreach (var (key, appMetadata) in appDict) {
                if (appMetadata.packageName != packagename) continue;
                var oldValue = appDict[key];
                UpdateAppData(oldValue, raw);
                return;
            }

            appDict[-1] = GetAppFore(fallbackPackageName, timePeriod, raw);
        }

        /// <summary>
        /// Changes are made on the object passed in and are not written back to its dictionary.
        /// </summary>
        private static void UpdateAppData(AppData old, BatteryAppDrain latest) {
            old.foregroundTime += latest.foregroundTime;
            old.appDrain += latest.totalDrop;
            old.visitCount += latest.visitCount;
        }

        private static bool AppCannotSendData(string packagename, IDictionary<string, int> appExceptionMap) {
            return appExceptionMap.ContainsKey(packagename) && appExceptionMap[packagename] == 0;
        }

        /// <summary>
        /// Only drain fields are set; upload, download and connectionTypeId keep whatever AppData's
        /// constructor gives.
        /// </summary>
        private static AppData GetAppFore(string packagename, TimePeriod timePeriod,
            BatteryAppDrain batteryAppDrain) {
            return new AppData(timePeriod.startTime) {
                packageName = packagename,
                foregroundTime = batteryAppDrain.foregroundTime,
                appDrain = batteryAppDrain.totalDrop,
                visitCount = batteryAppDrain.visitCount
            };
        }

        /// <summary>
        /// Sums traffic of all excluded system apps per converted connection type, changing an
        /// existing entry in place.
        /// </summary>
        private static void UpdateSystemBucket(IDictionary<int, AppData> systemDic, AppUsageData appUsage,
            long time) {
            var key = ConvertConnectionType(appUsage);
            if (systemDic.ContainsKey(key)) {
                var value = systemDic[key];
                value.upload += appUsage.upload;
                value.download += appUsage.download;
            } else {
                systemDic.Add(key, GetAppData("system", appUsage, time));
            }
        }

        private static void UpdateUnknownBucket(IDictionary<int, AppData> unknownDic, AppUsageData appUsage,
            long time) {
            var key = ConvertConnectionType(appUsage);
            if (unknownDic.ContainsKey(key)) {
                var value = unknownDic[key];
                value.upload += appUsage.upload;
                value.download += appUsage.download;
            } else {
                unknownDic.Add(key, GetAppData("unknown", appUsage, time));
            }
        }

        private static AppData GetAppData(string appName, AppUsageData appUsage, long time) {
            return new AppData(time) {
                packageName = appName,
                connectionTypeId = ConvertConnectionType(appUsage),
                upload = appUsage.upload,
                download = appUsage.download
            };
        }

        /// <summary>
        /// Roaming is checked only for types other than Wifi and MobileData: a MobileData record
        /// with roaming set stays MobileData, while any other type becomes Roaming when roaming is
        /// set and Others otherwise.
        /// </summary>
        private static int ConvertConnectionType(AppUsageData appData) {
            return appData.connectionTypeId switch {
                (int)Wifi => (int)DataStore.CollectorRaws.ConnectionType.Wifi,
                (int)MobileData => (int)DataStore.CollectorRaws.ConnectionType.MobileData,
                _ => appData.roaming
                    ? (int)DataStore.CollectorRaws.ConnectionType.Roaming
                    : (int)DataStore.CollectorRaws.ConnectionType.Others
            };
        }

        public override string GetName() {
            return NAME;
        }

        public override void OnSuccessfulCook() {
        }
    }
}
