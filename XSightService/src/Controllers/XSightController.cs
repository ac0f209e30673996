/*
 * Top-level service controller built on BaseController. Start continues only when McConfig has
 * entries. It then resets stored server records, creates and connects the messenger, and either
 * applies pending configs or schedules a repeating check-in. It also assembles agent status and
 * socket messages, locking each running list it reads, and records an inactive foreground entry on
 * sleep. Several public members only forward to base.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DataStore;
using DataStore.CollectorRaws;
using DataStore.Constants;
using DataStore.Utils;
using IPC;
using XSightService.Collectors;
using XSightService.Configs;
using XSightService.Controllers;
using XSightService.Configuration;
using XSightService.Configuration.Managers;
using XSightService.Configuration.Utils;
using XSightService.Cookers;
using XSightService.Interfaces;
using XSightService.LiveView;
using XSightService.Messengers;
using XSightService.Model;
using XSightService.Scheduler;
using XSightService.Utils;
using XSightService.WatchList;

namespace XSightService.Controllers
{
    public class XSightController : BaseController, IXSightController
    {
        private const string TAG = "XSightController";

        /// <summary>
        /// base.Start runs even when McConfig is empty; only the rest of startup depends on
        /// enrollment data.
        /// </summary>
        public void Start()
        {
            base.Start();
            var mcConfig = McConfig.GetMcConfig();
            if (!mcConfig.Any())
            {
                return;
            }

            Log.D(TAG, "mobicontrol is enrolled and controller is starting");

            //mark this service first start entrance
            DbUtil.SetServerAddress("");
            // Together with the preceding call, this blanks both stored server records on each
            // start, so status shows no connected server until something sets it again; the
            // controller start time is stamped next.
            DbUtil.SetConnectedXasServer("");
            DbUtil.SetControllerStartTime();

            //Start Messenger
            messenger = new Messenger();
            // The connection is made right after the messenger is created and before any config is
            // applied.
            Connect();

            //We are either starting service loads for first-time or we were just resumed.
            //If we just resumed from config then we already have a queue to process
            StartWithConfig();
        }

        private void StartWithConfig()
        {
            // Only the remaining types decide the branch. For example, stored types {prof, xasCfg}
            // leave {prof}, so RestartWithConfig runs, while {xasCfg} alone leaves none and only
            // the repeating check-in from Util.GetMillisFromHour(1) is scheduled.
            var configTypes = XSightConfigManager.GetConfigTypes();
            //Ignore config types handled separately
            configTypes.Remove("xasCfg");
            configTypes.Remove("sysBILst");

            if (configTypes.Count > 0)
            {
                //There are configs to be processed, wait for them to finish before going to next entry
                Log.D(TAG, "Config present");
                RestartWithConfig(configTypes);
            }
            else
            {
                TimeScheduler.instance.ScheduleRepeatingTimer(new TimerTask(base.CheckIn), Util.GetMillisFromHour(1));
            }
        }

        public AgentStatusMsg GetAgentStatusMsg()
        {
            // The profile config may be null; the fields read from it then fall back to an empty
            // name and 512.
            var agentConfig = ConfigManagerFactory.GetInstance<AgentConfigManager>("prof")?.config;
            var agentStatusMsg = new AgentStatusMsg();

            //Connection status
            var connectionStatus = Util.GetConnectionStatus();
            // The connection and authentication flags are read from the messenger only when it
            // exists and Util reports a network connection; otherwise they keep AgentStatusMsg's
            // initial values.
            if (messenger != null && connectionStatus.isConnected)
            {
                agentStatusMsg.isConnected = messenger.IsConnected();
                agentStatusMsg.isAuthenticated = messenger.IsAuthenticated();
            }

            var mcConfig = McConfig.GetMcConfig();
            // Device id, device name and the active collector, cooker and watchlist lists are
            // filled only when McConfig has entries; missing keys give empty strings.
            if (mcConfig.Any())
            {
                agentStatusMsg.deviceId = mcConfig.GetValueOrDefault("Device.DeviceID", "");
                agentStatusMsg.mcDeviceName = mcConfig.GetValueOrDefault("Device.DeviceName", "");

                UpdateActiveCollectors(agentStatusMsg);
                UpdateActiveCookers(agentStatusMsg);
                UpdateActiveWatchlist(agentStatusMsg);
            }

            agentStatusMsg.agentVersion = Util.GetXSightVersionString();
            agentStatusMsg.osVersion = Environment.OSVersion.Version.ToString();
            agentStatusMsg.batteryCapacity = Util.GetBatteryRatedCapacity(1);
            agentStatusMsg.xsightProfileName = agentConfig?.profileName ?? "";
            agentStatusMsg.collectorPeriod = collectorPeriod.ToString();
            agentStatusMsg.lastCollection = Util.GetFormattedDateString(DbUtil.GetCollectorLastRun());
            agentStatusMsg.cookerPeriod = cookerPeriod.ToString();
            agentStatusMsg.cookFrom = Util.GetFormattedDateString(DbUtil.GetCookerLastRun());
            agentStatusMsg.lastUpload = Util.GetLastUploadString();
            agentStatusMsg.nextUpload = Util.GetNextUploadString();
            agentStatusMsg.nextCollectionTime = GetNextCollectionTime();

            // The database file size is read directly from disk and cast to int.
            FileInfo dbFileInfo = new(Constant.DATABASE_PATH);
            agentStatusMsg.dbSize = (int)dbFileInfo.Length;
            agentStatusMsg.xsightServerAddress = CommUtils.GetAllServerAddresses();
            agentStatusMsg.deliverySource = Util.GetDeliverySource();
            agentStatusMsg.appStrgThreshold = agentConfig?.appStorageChange ?? 512;
            agentStatusMsg.deliveryStartTime = Util.GetFormattedTime(randomCookEarliestOffset);
            agentStatusMsg.deliveryWindowSize = Util.GetFormattedTime(randomCookLatestOffset);
            agentStatusMsg.cookStatus = DbUtil.GetCookStatus() != "" ? DbUtil.GetCookStatus() : "Cook is not initiated";
            agentStatusMsg.xsightConnectedServer = DbUtil.GetConnectedXasServer("");

            // Socket and battery details are added last and appear only when a
            // SmartBatteryCollector is running.
            UpdateSocketInfo(agentStatusMsg);
            UpdateSmartBatteryList(agentStatusMsg);
            return agentStatusMsg;
        }

        /// <summary>
        /// Builds a message holding only socket info; it stays empty when no SmartBatteryCollector
        /// is running.
        /// </summary>
        public XtSocketMsg GetXtSocketMsg()
        {
            var xtSocketMsg = new XtSocketMsg();
            UpdateSocketInfo(xtSocketMsg);
            return xtSocketMsg;
        }

        private string GetNextCollectionTime()
        {
            // A period of 0 or less yields the literal "0"; otherwise the time from
            // Util.GetNextWholeTime(collectorPeriod) is formatted.
            if (collectorPeriod > 0)
            {
                long nextWholeTime =
                    Util.GetNextWholeTime(collectorPeriod);
                return Util.GetFormattedDateString(nextWholeTime);
            }
            else
            {
                return "0";
            }
        }

        private void UpdateActiveCollectors(AgentStatusMsg agentStatusMsg)
        {
            // Each list is read under a lock on itself, the same object WatchlistController locks
            // for the evaluator list, so enumeration does not interleave with code that takes that
            // lock.
            lock (runningCollectors)
            {
                foreach (var collector in runningCollectors)
                {
                    agentStatusMsg.activeCollectors.Add(collector.GetName());
                }
            }
        }

        private void UpdateActiveCookers(AgentStatusMsg agentStatusMsg)
        {
            lock (runningCookers)
            {
                foreach (var cooker in runningCookers)
                {
                    agentStatusMsg.activeCookers.Add(cooker.GetName());
                }
            }
        }

        private void UpdateActiveWatchlist(AgentStatusMsg agentStatusMsg)
        {
            lock (runningWatchlistEvaluators)
            {
                foreach (var watchList in runningWatchlistEvaluators)
                {
                    // The name and threshold text are joined with no separator.
                    agentStatusMsg.activeWatchList.Add(watchList.GetName() + watchList.GetViolationThresholdStr());
                }
            }
        }

        private void UpdateSocketInfo(AgentStatusMsg agentStatusMsg)
        {
            lock (runningCollectors)
            {
                // Only the first running SmartBatteryCollector is used; if none is running, the
                // message is left unchanged.
                var sbCollector = runningCollectors.FirstOrDefault(it => it is SmartBatteryCollector) as SmartBatteryCollector;
                sbCollector?.GetSocketInfo(agentStatusMsg);
            }
        }

        private void UpdateSocketInfo(XtSocketMsg xtSocketMsg)
        {
            lock (runningCollectors)
            {
                var sbCollector = runningCollectors.FirstOrDefault(it => it is SmartBatteryCollector) as SmartBatteryCollector;
                if (sbCollector is null)
                {
                    return;
                }
                sbCollector.GetSocketInfo(xtSocketMsg);
            }
        }

        private void UpdateSmartBatteryList(AgentStatusMsg agentStatusMsg)
        {
            lock (runningCollectors)
            {
                var sbCollector = runningCollectors.FirstOrDefault(it => it is SmartBatteryCollector) as SmartBatteryCollector;
                sbCollector?.GetSmartBatteryDetails(agentStatusMsg);
            }
        }

        /// <summary>
        /// These members hide the base members of the same name with new and forward to them
        /// unchanged, so the behaviour lives in BaseController.
        /// </summary>
        public new void Connect()
        {
            base.Connect();
        }

        public new void Disconnect()
        {
            base.Disconnect();
        }

        public new void Stop()
        {
            base.Stop();
        }

        public new void CheckIn()
        {
            base.CheckIn();
        }

        public new void ManualCook()
        {
            base.ManualCook();
        }

        public LiveViewUiMsg GetLvUiMsg()
        {
            return base.GetLvUiMsg();
        }

        public void OnSleep()
        {
            // Records an "inactive" foreground entry stamped with the current time, then stops the
            // live view session while the database context is still open; the context is disposed
            // when the block ends.
            var sleepEvent = new ForegroundApplicationRaw(Util.GetCurrentTimeMillis, "inactive");
            using (var dbContext = new XSightDbContext())
            {
                dbContext.ForegroundApplicationRaws.Insert(sleepEvent);
                StopLvSession();
            }
        }
    }
}
