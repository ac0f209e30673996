using DataStore;
using DataStore.CollectorRaws;
using DataStore.Utils;
using Dratavo.XTSocket.Ipc.models;
using IPC;
using XSightService.Collectors.Utils;
using XSightService.Messengers;
using XSightService.Model;
using XSightService.Utils;
using XSightService.Utils.BatteryUtils;

namespace XSightService.Collectors;

/// <summary>
/// Smart (hot-swap) batteries over XTSocket. InitSocket discovers and connects the sockets once a
/// messenger is there; each collection writes one SmartBatteryRaw per socket and slot. The
/// connected sockets, keyed by ProgId, are also the lock for every reader.
/// </summary>
public class SmartBatteryCollector : BaseCollector
{
    private const string TAG = nameof(SmartBatteryCollector);
    public const string NAME = "smart_battery_collector";
    private readonly Dictionary<string, SocketData> connectedSockets = new();
    private SmartBatteryInitHandler? initHandler;

    /// <summary>
    /// One request for the battery list; its answer carries every battery's features.
    /// </summary>
    public static List<Request> GetBatteryDataRequest()
    {
        return new List<Request> { new Request(SmartBatteryInfo.BATTERIES_INFO, null) };
    }

    public override string GetName()
    {
        return NAME;
    }

    public override void Start()
    {
        Log.D(TAG, "Start");
    }

    /// <summary>
    /// A null messenger leaves the sockets undiscovered until a later InitSocket.
    /// </summary>
    public void InitSocket(Messenger? messenger)
    {
        if (messenger == null)
        {
            Log.D(TAG, "no messenger, sockets not initialised");
            return;
        }
        initHandler?.Stop();
        initHandler = new SmartBatteryInitHandler(connectedSockets, messenger);
        initHandler.Init();
    }

    public override void Collect(TimePeriod period)
    {
        // Discovery waits for a connected messenger, so it is retried while no socket is connected.
        if (connectedSockets.Count == 0)
        {
            initHandler?.Init();
        }

        var raws = new List<SmartBatteryRaw>();
        lock (connectedSockets)
        {
            foreach (var socketData in connectedSockets.Values)
            {
                try
                {
                    raws.AddRange(ReadSlots(socketData, period.endTime));
                }
                catch (Exception e)
                {
                    Log.E(TAG, $"reading {socketData.progId} failed: {e.Message}");
                }
            }
        }

        if (raws.Count == 0) return;
        using var db = new XSightDbContext();
        db.SmartBatteryRaws.Insert(raws);
    }

    private static List<SmartBatteryRaw> ReadSlots(SocketData socketData, long time)
    {
        var batteryInfo = socketData.socket;
        if (!batteryInfo.RequestData(GetBatteryDataRequest()))
        {
            Log.D(TAG, "no battery data from " + socketData.progId);
            return new List<SmartBatteryRaw>();
        }
        // Compared with the stored rows before this reading joins them.
        SmartBatteryUiUtils.UpdateUi(batteryInfo);
        return Enumerable.Range(0, batteryInfo.GetBatteryCount())
            .Select(slot => new SmartBatteryRaw(time,
                socketData.progId,
                slot,
                batteryInfo.GetBatteryId(slot) ?? "",
                batteryInfo.GetCurrentCharge(slot) ?? 0,
                batteryInfo.GetCurrentCapacity(slot) ?? 0,
                batteryInfo.GetCycleCount(slot) ?? 0))
            .ToList();
    }

    public void GetSocketInfo(AgentStatusMsg msg)
    {
        lock (connectedSockets)
        {
            SmartBatteryUiUtils.GetSocketInfo(msg, connectedSockets.Values.FirstOrDefault());
        }
    }

    /// <summary>
    /// The battery details come from a fresh reading; a socket that gives none shows no
    /// batteries.
    /// </summary>
    public void GetSocketInfo(XtSocketMsg msg)
    {
        lock (connectedSockets)
        {
            var socketData = connectedSockets.Values.FirstOrDefault();
            var hasData = socketData?.socket.RequestData(GetBatteryDataRequest()) ?? false;
            SmartBatteryUiUtils.GetSocketInfo(msg, hasData ? socketData : null);
        }
    }

    public void GetSmartBatteryDetails(AgentStatusMsg msg)
    {
        lock (connectedSockets)
        {
            SmartBatteryUiUtils.GetSmartBatteryDetails(msg, connectedSockets);
        }
    }

    public override void Clear(TimePeriod period)
    {
        using var db = new XSightDbContext();
        db.SmartBatteryRaws.DeleteByTime(period.startTime, period.endTime);
    }

    public override void Stop()
    {
        Log.D(TAG, "Stop");
        initHandler?.Stop();
        initHandler = null;
        lock (connectedSockets)
        {
            foreach (var socketData in connectedSockets.Values)
            {
                socketData.socket.Disconnect();
            }
            connectedSockets.Clear();
        }
    }
}
