using DataStore;
using DataStore.GlobalSettingsRaws;
using DataStore.Utils;
using IPC;
using XSightService.Configuration;
using XSightService.Configuration.Managers;
using XSightService.Cookers;
using XSightService.Managers;
using XSightService.Messengers.Messages;
using XSightService.Model;
using XSightService.Scheduler;
using XSightService.Utils;

namespace XSightService.Controllers;

/// <summary>
/// Runs the cookers over the data collected since the last successful cook and sends the result
/// as one CookedDataMsg. The cook window is (cooker last run, collector last run]; once the server
/// acknowledges it, the cooker last run moves forward and OnSuccess tells each cooker.
/// </summary>
public class CookerController
{
    private const string TAG = nameof(CookerController);
    private readonly BaseController baseController;
    // Until a collection after the start has run, the window holds nothing this run collected.
    private bool hasCollected;

    public CookerController(BaseController baseController)
    {
        this.baseController = baseController;
    }

    /// <summary>
    /// Rebuilds the running cookers, one per cooked data type, and returns the collectors they
    /// need.
    /// </summary>
    public HashSet<string> GetCollectors()
    {
        var collectors = new HashSet<string>();
        lock (baseController.runningCookers)
        {
            baseController.runningCookers.Clear();
            foreach (var cookedDataType in Enum.GetValues<CookedDataType>())
            {
                var cooker = BaseCooker.GetCooker(cookedDataType);
                if (cooker == null) continue;
                baseController.runningCookers.Add(cooker);
                cooker.requiredCollectors.ForEach(it => collectors.Add(it));
            }
        }
        return collectors;
    }

    public void ManualCook()
    {
        Log.D(TAG, "ManualCook");
        Cook(true);
    }

    /// <summary>
    /// The next cook is at the next whole cooker period plus a random offset inside the send
    /// window, so that devices do not all upload at once. Each cook schedules the next.
    /// </summary>
    public void ScheduleNextCook()
    {
        if (baseController.cookerPeriod <= 0) return;
        var nextCookTime = Util.GetNextWholeTime(baseController.cookerPeriod) + GetRandomCookOffset();
        DbUtil.SetNextCookerTime(nextCookTime);
        TimeScheduler.instance.ScheduleSingleTimer(GetTask(), Math.Max(0, nextCookTime - Util.GetCurrentTimeMillis));
        Log.D(TAG, "next cook will be at: " + Util.GetFormattedDateString(nextCookTime));
    }

    public void OnCollection() => hasCollected = true;

    public void Stop() => hasCollected = false;

    public void OnSuccess()
    {
        lock (baseController.runningCookers)
        {
            foreach (var cooker in baseController.runningCookers)
            {
                cooker.OnSuccessfulCook();
            }
        }
    }

    private TimerTask GetTask()
    {
        var task = new TimerTask(ScheduledCook);
        task.onFinish += ScheduleNextCook;
        return task;
    }

    private void ScheduledCook()
    {
        Cook(false);
    }

    private long GetRandomCookOffset()
    {
        var earliest = baseController.randomCookEarliestOffset;
        var latest = baseController.randomCookLatestOffset;
        return latest > earliest ? Random.Shared.NextInt64(earliest, latest) : earliest;
    }

    private void Cook(bool isManual)
    {
        var cookStatus = GetCookStatus();
        var endTime = DbUtil.GetCollectorLastRun();
        var cookerLastRun = DbUtil.GetCookerLastRun();
        // Before the first successful cook, the window is one cooker period long.
        var startTime = cookerLastRun != 0 ? cookerLastRun : endTime - baseController.cookerPeriod;
        if (cookStatus == CookStatusStrings.CAN_COOK && (!hasCollected || endTime <= startTime || endTime > Util.GetCurrentTimeMillis))
        {
            cookStatus = isManual && cookerLastRun != 0 && hasCollected
                ? CookStatusStrings.DATA_ALREADY_SENT
                : CookStatusStrings.DATA_UNAVAILABLE_TO_COOK + ": " +
                  Util.GetFormattedDateString(Util.GetNextWholeTime(baseController.collectorPeriod));
        }
        Log.D(TAG, $"cook status: {cookStatus}");
        // Stored before sending, so the server's acknowledgement is not overwritten.
        DbUtil.SetCookStatus(cookStatus);
        if (cookStatus == CookStatusStrings.CAN_COOK)
        {
            SendCookedData(new TimePeriod(startTime, endTime));
        }
        EventBus.Post(new AgentStatusMsg());
    }

    private string GetCookStatus()
    {
        if (!baseController.isOiRunning) return CookStatusStrings.CONTROLLER_NOT_RUNNING;
        var messenger = baseController.messenger;
        if (messenger == null) return CookStatusStrings.MESSENGER_NOT_INITIALIZED;
        if (string.IsNullOrEmpty(McUtils.GetDeviceId())) return CookStatusStrings.DEVICE_ID_UNAVAILABLE;

        var agentConfig = ConfigManagerFactory.GetInstance<AgentConfigManager>("prof")?.config;
        var connectionStatus = Util.GetConnectionStatus();
        // Cellular and roaming links are used only when the profile allows them; Wi-Fi or
        // Ethernet alongside them always is. A roaming link is cellular too: uploadRoaming rules it.
        var isMeteredOnly = !connectionStatus.isWifi && !connectionStatus.isEthernet &&
                            (connectionStatus.isRoaming ? !(agentConfig?.uploadRoaming ?? false)
                                : connectionStatus.isCellular && !(agentConfig?.uploadCellular ?? false));
        if (!connectionStatus.isConnected || isMeteredOnly) return CookStatusStrings.CELLULAR_OR_ROAMING_CONNECTION;
        if (!messenger.IsConnected()) return CookStatusStrings.NO_CONNECTION;
        if (!messenger.IsAuthenticated())
        {
            // The server answers an agent it does not support with a status other than 1.
            var agentStatus = DbUtil.GetAgentStatus();
            return agentStatus is null or "1" ? CookStatusStrings.NOT_AUTHENTICATED : CookStatusStrings.INCOMPATIBLE_AGENT_VERSION;
        }
        return CookStatusStrings.CAN_COOK;
    }

    private void SendCookedData(TimePeriod timePeriod)
    {
        Log.D(TAG, $"cooking {Util.GetFormattedDateString(timePeriod.startTime)} - {Util.GetFormattedDateString(timePeriod.endTime)}");
        // Nothing stored means no cook has succeeded yet.
        var isFirstCook = DbUtil.IsFirstCook();
        var cookedDataMsg = new CookedDataMsg
        {
            deviceId = McUtils.GetDeviceId(),
            configId = GetProfileConfigId(),
            versionCode = Util.GetXSightVersionCode(),
            timeOffset = (int)DateTimeOffset.Now.Offset.TotalMinutes,
            timeStart = timePeriod.startTime,
            timeEnd = timePeriod.endTime,
            batteryId = DbUtil.GetBatteryId(),
            carrier = Util.GetCellCarrierName()
        };
        lock (baseController.runningCookers)
        {
            foreach (var cooker in baseController.runningCookers)
            {
                try
                {
                    cooker.Cook(timePeriod, isFirstCook, cookedDataMsg);
                }
                catch (Exception e)
                {
                    // One failing cooker leaves its section empty; the others are still sent.
                    Log.E(TAG, $"{cooker.GetName()} failed: {e}");
                }
            }
        }
        cookedDataMsg.flags = GetFlags(cookedDataMsg);
        baseController.lastTriedCookEndTime = timePeriod.endTime;
        baseController.messenger?.SendMessageBlocking(cookedDataMsg);
    }

    /// <summary>
    /// One bit per section that holds data, at the position of its CookedDataType. The sections
    /// follow the header only when some bit is set.
    /// </summary>
    private static int GetFlags(CookedDataMsg cookedDataMsg)
    {
        var flags = 0;
        if (cookedDataMsg.deviceDataList.Count > 0) flags |= 1 << (int)CookedDataType.BatteryUsed;
        if (cookedDataMsg.smartDataList.Count > 0) flags |= 1 << (int)CookedDataType.SmartUsed;
        if (cookedDataMsg.appDataList.Count > 0) flags |= 1 << (int)CookedDataType.DataUsed;
        if (cookedDataMsg.appEventList.Count > 0) flags |= 1 << (int)CookedDataType.Application;
        if (cookedDataMsg.locDataList.Count > 0) flags |= 1 << (int)CookedDataType.Location;
        return flags;
    }

    private static string GetProfileConfigId()
    {
        using var db = new XSightDbContext();
        return db.ConfigRaws.GetLatestForType(ConfigTypes.PROFILE)?.ConfigId ?? "";
    }
}
