/*
 * Holds the agent's shared runtime state: running collectors, cookers, watchlist evaluators,
 * default live-view monitors, periods and offsets. It also builds the cooker, collector,
 * watchlist, messenger and live-view session controllers and the EventBus receivers, passing each
 * this instance. Configuration drives the work: RestartWithConfig maps each changed config key to
 * a re-initialization step and then arms the matching timers through Schedulers. Bus messages
 * return through the public On... methods: a collection starts cooking and watchlist checks, a
 * response status of 2 records a successful cook, and a connection may start a late cook. Stop
 * cancels timers, stops the controllers, zeroes the periods and unregisters the receivers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataStore.Utils;
using IPC;
using IPC.Models;
using Newtonsoft.Json;
using XSightService.Collectors;
using XSightService.Configuration;
using XSightService.Configuration.Managers;
using XSightService.Configuration.Models;
using XSightService.Configuration.Utils;
using XSightService.Cookers;
using XSightService.Exceptions;
using XSightService.Interfaces;
using XSightService.LiveView;
using XSightService.LiveView.Interfaces;
using XSightService.LiveView.Messages;
using XSightService.LiveView.Monitors;
using XSightService.Managers;
using XSightService.Messengers;
using XSightService.Messengers.Messages;
using XSightService.Model;
using XSightService.Receivers;
using XSightService.Scheduler;
using XSightService.Utils;
using XSightService.WatchList;

namespace XSightService.Controllers;

/// <summary>
/// The sub-controllers read and write the public properties below as shared state;
/// CollectorController, for example, uses runningCollectors, collectorPeriod, isOiRunning,
/// messenger and lastTriedCookEndTime.
/// </summary>
public abstract class BaseController : IReceiver
{
    private const string TAG = nameof(BaseController);
    private readonly CookerController cookerController;
    private readonly CollectorController collectorController;
    private readonly WatchlistController watchlistController;
    private readonly MessengerController messengerController;
    private readonly LvSessionController lvSessionController;
    private readonly CommStatusReceiver commStatusReceiver;
    private readonly CollectionReceiver collectionReceiver;
    private readonly XSightConfigReceiver xsightConfigReceiver;
    private readonly LvMessageReceiver lvMessageReceiver;
    private readonly CookedMsgResponseReceiver cookedMsgResponseReceiver;
    public Messenger? messenger { get; set; }
    /// <summary>
    /// CollectorController also uses this set as its lock object, so any code that changes it from
    /// another thread should take the same lock.
    /// </summary>
    public HashSet<BaseCollector> runningCollectors { get; set; } = new();
    public long collectorPeriod { get; set; }
    public List<BaseCooker> runningCookers { get; set; } = new();
    public long cookerPeriod { get; set; }
    /// <summary>
    /// Both offsets are in milliseconds and are set only by SetCookerVariables.
    /// </summary>
    public long randomCookEarliestOffset { get; set; }
    public long randomCookLatestOffset { get; set; }
    public List<BaseWatchlistEvaluator> runningWatchlistEvaluators { get; set; } = new();
    public Dictionary<int, BaseMonitor> defaultRunningMonitors { get; set; } = new();
    /// <summary>
    /// Set to true only when the "prof" config carries a non-empty profileName. CollectorController
    /// returns early from scheduling and collecting while it is false.
    /// </summary>
    public bool isOiRunning { get; set; }
    /// <summary>
    /// On a successful cook this is stored as the cooker's last run, and it anchors the 14-day
    /// cutoff used when collector data is cleared.
    /// </summary>
    public long lastTriedCookEndTime { get; set; }

    /// <summary>
    /// Nothing is subscribed to the EventBus here; the receivers start getting messages only after
    /// Start calls RegisterReceivers.
    /// </summary>
    protected BaseController()
    {
        cookerController = new CookerController(this);
        collectorController = new CollectorController(this);
        watchlistController = new WatchlistController(this);
        messengerController = new MessengerController(this);
        lvSessionController = new LvSessionController(this);

        commStatusReceiver = new CommStatusReceiver(this);
        collectionReceiver = new CollectionReceiver(this);
        xsightConfigReceiver = new XSightConfigReceiver(this);
        cookedMsgResponseReceiver = new CookedMsgResponseReceiver(this);
        lvMessageReceiver = new LvMessageReceiver(this);
    }

    private HashSet<string> GetCollectors()
    {
        return cookerController.GetCollectors();
    }

    private void ScheduleNextCollection()
    {
        collectorController.ScheduleNextCollection();
    }

    private void CheckWatchlist(long endTime)
    {
        watchlistController.CheckWatchlist(endTime);
    }

    private void ReInitCollectors(ISet<string> collectorsToStart)
    {
        collectorController.ReInitCollectors(collectorsToStart);
    }

    protected void ReInitLvDefaultMonitors()
    {
        lvSessionController.ReInitDefaultMonitors();
    }

    private void InitWatchlistEvaluators(Watchlist watchlist, ISet<string> collectorsToStart)
    {
        watchlistController.InitWatchlistEvaluators(watchlist, collectorsToStart);
    }

    /// <summary>
    /// Periods are set first because the collector scheduling and watchlist checks use
    /// collectorPeriod. The collector names the cookers need are passed to the watchlist
    /// evaluators, and the collectors are then reinitialized from that same set.
    /// </summary>
    private void InitCollectors()
    {
        SetCollectorVariables();
        var collectorsToStart = GetCollectors();
        InitWatchlistEvaluators(ConfigManagerFactory.GetInstance<AgentConfigManager>(
                "prof").config.watchlist,
            collectorsToStart
        );
        ReInitCollectors(collectorsToStart);
    }

    private void RegisterReceivers()
    {
        EventBus.CommStatusReceivers += commStatusReceiver.OnReceive;
        EventBus.CollectionMsgReceivers += collectionReceiver.OnReceive;
        EventBus.ConfigSyncMsgReceivers += xsightConfigReceiver.OnReceive;
        EventBus.CookedMsgResponseReceivers += cookedMsgResponseReceiver.OnReceive;
        EventBus.LvMessageReceiver += lvMessageReceiver.OnReceive;
    }

    private void UnregisterReceivers()
    {
        EventBus.CommStatusReceivers -= commStatusReceiver.OnReceive;
        EventBus.CollectionMsgReceivers -= collectionReceiver.OnReceive;
        EventBus.ConfigSyncMsgReceivers -= xsightConfigReceiver.OnReceive;
        EventBus.CookedMsgResponseReceivers -= cookedMsgResponseReceiver.OnReceive;
        EventBus.LvMessageReceiver -= lvMessageReceiver.OnReceive;
    }

    /// <summary>
    /// Zero periods are the stopped state; SetCookerVariables and SetCollectorVariables must run
    /// again before cooking or collecting is scheduled.
    /// </summary>
    private void SetDefaultValue()
    {
        collectorPeriod = 0;
        cookerPeriod = 0;
        randomCookEarliestOffset = 0;
        randomCookLatestOffset = 0;
    }

    /// <summary>
    /// The cook status, first-cook flag, upload time and cooker last run are stored before
    /// collector data older than the 14-day cutoff is cleared. The cooker controller is then
    /// notified, and device info is checked last.
    /// </summary>
    private void OnSuccessfulCook()
    {
        DbUtil.SetCookStatus(CookStatusStrings.SUCCESS);
        DbUtil.SetFirstCook(false);
        DbUtil.SetLastUploadTime();
        DbUtil.SetCookerLastRun(lastTriedCookEndTime);
        collectorController.Clear();
        cookerController.OnSuccess();
        SendDeviceInfoMsg();
    }

    private void SendDeviceInfoMsg()
    {
        var lastCarrier = DbUtil.GetLastCarrier("");
        // Device info is sent only when the current cell carrier differs from the stored one.
        if (Util.GetCellCarrierName() == lastCarrier) return;

        var deviceInfoMsg = CommUtils.GetDeviceInfoMsg();
        Log.D(TAG,
            $"carrier has changed, new carrier: {deviceInfoMsg.deviceInfo.carrier} sending new device info");
        // Blocks until the send completes; with no messenger set, nothing is sent.
        messenger?.SendMessageBlocking(deviceInfoMsg);
    }

    /// <summary>
    /// Only the bus receivers are registered here; collectors, cookers and timers are set up when a
    /// config change reaches RestartWithConfig.
    /// </summary>
    protected void Start()
    {
        RegisterReceivers();
    }

    protected void CheckIn()
    {
        messengerController.CheckIn();
    }

    protected void Connect()
    {
        messengerController.Connect();
    }

    protected void Disconnect()
    {
        messengerController.Disconnect();
    }

    protected void ManualCook()
    {
        cookerController.ManualCook();
    }

    protected void ScheduleNextCook()
    {
        cookerController.ScheduleNextCook();
    }

    protected void ScheduleNextLvCollection()
    {
        lvSessionController.ScheduleNextLvCollection();
    }

    protected void StopLvSession()
    {
        lvSessionController.StopLvSessions();
    }

    /// <summary>
    /// The messenger is stopped and all timer tasks are removed before the collectors and cookers
    /// stop, so no scheduled run fires into a half-stopped state.
    /// </summary>
    protected void Stop()
    {
        messengerController.Stop();
        TimeScheduler.instance.RemoveAllTask();
        collectorController.Stop();
        cookerController.Stop();
        ConfigManagerFactory.Dispose();
        SetDefaultValue();
        UnregisterReceivers();
        isOiRunning = false;
    }

    /// <summary>
    /// The order matters: the messenger, exceptions and cooker timing are set before collectors are
    /// initialized, and Schedulers runs last so the timers use the new periods. For example,
    /// {"cookCfg","prof"} runs SetCookerVariables, then InitCollectors, then ScheduleNextCollection
    /// and ScheduleNextCook.
    /// </summary>
    protected void RestartWithConfig(HashSet<string> changedConfigs)
    {
        Log.D(TAG, "RestartWithConfig " + JsonConvert.SerializeObject(changedConfigs));
        if (changedConfigs.Contains("xasCfg")) InitMessenger();
        if (changedConfigs.Contains("sysBILst")) UpdateAppExceptions();
        if (changedConfigs.Contains("cookCfg")) SetCookerVariables();

        if (changedConfigs.Contains("prof"))
        {
            var agentConfig = ConfigManagerFactory.GetInstance<AgentConfigManager>("prof").config;
            if (string.IsNullOrEmpty(agentConfig.profileName))
            {
                // Collection stops through the isOiRunning checks in CollectorController; the
                // collectors already running are not stopped here.
                isOiRunning = false;
            }
            else
            {
                isOiRunning = true;
                InitCollectors();
            }
        }
        if (changedConfigs.Contains("lvCfg")) ReInitLvDefaultMonitors();
        Schedulers(changedConfigs);
    }

    private void InitMessenger()
    {
        var serverAddress = ConfigManagerFactory.GetInstance<MessengerConfigManager>(
            "xasCfg").config.serverAddress;
        DbUtil.SetServerAddress(serverAddress);
        // Only the whole string is trimmed before splitting on commas, so "a,b " becomes "a" and
        // "b".
        messenger?.AddServerAddress(serverAddress.Trim().Split(',').ToList());
        Connect();
    }

    private void UpdateAppExceptions()
    {
        var config = ConfigManagerFactory.GetInstance<AppExceptionManager>(
            "sysBILst").config;
        ApplicationExceptionUtil.UpdateApplicationException(config);
    }

    private void SetCollectorVariables()
    {
        var agentConfig = ConfigManagerFactory.GetInstance<AgentConfigManager>("prof").config;
        // The configured period is in minutes and is stored in milliseconds.
        collectorPeriod = agentConfig.collectorsPeriod.GetMillisFromMin();
    }

    private void SetCookerVariables()
    {
        var cookConfig = ConfigManagerFactory.GetInstance<CookConfigManager>("cookCfg").config;
        cookerPeriod = cookConfig.cookerPeriod.GetMillisFromMin();
        // The send time, in seconds, is taken modulo the cook period so the offset falls within
        // one period. For example, a 60 min period (3,600,000 ms) and 4,000 s (4,000,000 ms) give
        // 400,000 ms. A cookerPeriod of 0 here throws DivideByZeroException.
        randomCookEarliestOffset = cookConfig.cookedMsgSendTime.GetMillisFromSec() % cookerPeriod;
        randomCookLatestOffset = cookConfig.cookedMsgSendPeriod.GetMillisFromMin();
    }

    /// <summary>
    /// If the profile updated, schedule the next collection.
    /// If cooker updated, schedule the next cook.
    /// If lv updated, schedule the next lv default monitor collection.
    /// </summary>
    /// <param name="changedConfigs"></param>
    public void Schedulers(HashSet<string> changedConfigs)
    {
        if (changedConfigs.Contains("prof")) ScheduleNextCollection();
        if (changedConfigs.Contains("cookCfg")) ScheduleNextCook();
        if (changedConfigs.Contains("lvCfg")) ScheduleNextLvCollection();
    }

    /// <summary>
    /// Each finished collection first tells the cooker controller, then checks the watchlist at the
    /// collection's end time, and then reinitializes the device-drop report receiver.
    /// </summary>
    public void OnCollectionReceive(CollectionMsg msg)
    {
        cookerController.OnCollection();
        CheckWatchlist(msg.endTime);
        Utils.DeviceDropUtils.DeviceDropReportReceiver.instance.ReInit();
    }

    public void OnXSightConfigReceive(ConfigSyncMsg msg)
    {
        Log.D(TAG, $"got sync msg isNotify:{msg.isNotify}");
        // A notify message only asks the server for the config by sending a sync request. A
        // message without the notify flag carries diffs, which are applied; an empty or null diff
        // list changes nothing.
        if (msg.isNotify)
        {
            messenger?.SendMessage(XSightConfigManager.GetConfigSyncRequest());
        }
        else
        {
            if (msg.ConfigDiffs != null && msg.ConfigDiffs.Count > 0)
            {
                // Cancel Register
                TimeScheduler.instance.RemoveTask(new TimerTask(CheckIn));
                RestartWithConfig(XSightConfigManager.instance.HandleDiffs(msg.ConfigDiffs));
            }
        }
    }

    /// <summary>
    /// Status 1 triggers a new check-in, status 2 marks the cook as successful, and any other value
    /// is ignored.
    /// </summary>
    public void OnCookedMsgResponseStatus(int status)
    {
        switch (status)
        {
            case 1:
                CheckIn();
                break;
            case 2:
                Log.D(TAG, "cooked msg received in server successfully");
                OnSuccessfulCook();
                break;
        }
    }

    public void OnCommConnected(bool isAuthenticated)
    {
        // Example: last run T, a 60 min period and a 10 min latest offset give a next run at T+70
        // min. The cooker counts as late only when the time is after T+70 min and no later than
        // T+85 min.
        var cookerNextRun = DbUtil.GetCookerLastRun() + cookerPeriod + randomCookLatestOffset;
        var isCookerBeingLate =
            Util.GetCurrentTimeMillis > cookerNextRun &&
            !(Util.GetCurrentTimeMillis > cookerNextRun + 15.GetMillisFromMin());
        // The non-short-circuit & evaluates all three bools. The cook runs only when profiling is
        // on, the connection is authenticated and the cook is within the late window.
        if (isOiRunning & isAuthenticated & isCookerBeingLate)
        {
            ManualCook();
            // The watchlist is checked at the last whole collector-period boundary that has
            // already passed.
            CheckWatchlist(Util.GetPassedWholeTime(collectorPeriod));
        }
    }

    public void OnCommDisconnected()
    {
        StopLvSession();
    }

    public void DoCollection()
    {
        collectorController.TriggeredCollection();
    }

    public void OnLvMessageReceive(LvMessage lvMessage)
    {
        Log.D(TAG, "OnLvMessageReceiver " + typeof(LvMessage));
        // Based on LV msg, create LV session.
        lvMessage.Process(lvSessionController);
        // Posting a LiveViewUiMsg lets live-view listeners, such as the UI pipe controller, send
        // the updated session list.
        EventBus.Post(new LiveViewUiMsg());
    }

    protected LiveViewUiMsg GetLvUiMsg()
    {
        var lvUiMsg = new LiveViewUiMsg();
        // Convert
        var sessionDetails = lvSessionController.GetSessions().Values.OrderBy(value => value.GetStartTime());
        foreach (var sessionDetail in sessionDetails)
        {
            lvUiMsg.sessionsDetails.Add(new SessionDetails()
            {
                Name = sessionDetail.GetViewName(),
                Id = sessionDetail.GetViewId(),
                Status = sessionDetail.GetViewStatus().ToTitleCase(),
                StartTime = Util.GetLocalDateTime(sessionDetail.GetStartTime()).ToShortTimeString(),
                StdTopics = sessionDetail.GetStandardTopicIds().Count - 1,
                CustomTopics = sessionDetail.GetCustomTopicIds().Count
            });
        }
        return lvUiMsg;
    }
}
