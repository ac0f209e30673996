/*
 * Discovers smart battery sockets, connects each one, saves its battery id and registers it in the
 * connectedSockets dictionary shared with the caller. Each registered socket is then sent to the
 * messenger as a SmartInfoMsg. SmartInfoMsg replies arriving on the EventBus carry a config, which
 * is saved and applied to the matching socket. The constructor subscribes to those replies and
 * Stop unsubscribes. Init does nothing unless the messenger is connected.
 */
using DataStore.Utils;
using IPC;
using Newtonsoft.Json.Linq;
using Dratavo.XTSocket.Ipc.models;
using XSightService.Managers;
using XSightService.Messengers;
using XSightService.Messengers.Messages;
using XSightService.Model;
using XSightService.Utils;
using XSightService.Utils.BatteryUtils;

namespace XSightService.Collectors.Utils;

public class SmartBatteryInitHandler
{
    private const string TAG = nameof(SmartBatteryInitHandler);

    private readonly Dictionary<string, SocketData> connectedSockets;
    private readonly Messenger messenger;

    public SmartBatteryInitHandler(Dictionary<string, SocketData> connectedSockets, Messenger messenger)
    {
        this.connectedSockets = connectedSockets;
        this.messenger = messenger;
        EventBus.SmartInfoMsgReceivers += OnSmartInfoMsg;
    }

    public void Init()
    {
        if (!messenger.IsConnected())
        {
            Log.D(TAG, "Messenger isn't connected, won't init XTSocket");
            return;
        }

        Log.D(TAG, "starting xtsocket init");
        var batterySockets = new SmartBatteryInfo().Discover();

        // With no sockets, an AgentStatusMsg is posted so status listeners are refreshed; the loop
        // below then has nothing to do.
        if (batterySockets.Count == 0)
        {
            Log.D(TAG, "no sockets detected");
            EventBus.Post(new AgentStatusMsg());
        }

        AuthenticateSockets(batterySockets);
    }

    private void AuthenticateSockets(Dictionary<string, Socket> batterySockets)
    {
        foreach (var socket in batterySockets.Values)
        {
            // A new instance per socket is needed because each stays connected and is stored in
            // that socket's SocketData.
            IBatteryInfo batteryInfo = new SmartBatteryInfo();
            var isConnected = batteryInfo.Connect(socket.ProgId);
            if (!isConnected)
            {
                Log.D(TAG, "Socket failed to connect : ProgId - " + socket.ProgId);
                continue;
            }

            Log.D(TAG, "Socket connected : ProgId - " + socket.ProgId);
            // AddConnectedSocket must run before SendSmartInfoMsg, which looks the socket up in
            // connectedSockets by progId; without the entry, that lookup throws.
            SetBatteryId(batteryInfo);
            AddConnectedSocket(GetSocketData(socket, batteryInfo));
            SendSmartInfoMsg(socket.ProgId);
        }
    }

    private void SetBatteryId(IBatteryInfo batteryInfo)
    {
        batteryInfo.RequestData(SmartBatteryCollector.GetBatteryDataRequest());
        // Only slot 0 of each socket is passed to DbUtil.
        DbUtil.SetBatteryId(batteryInfo.GetBatteryId(0));
    }

    private void AddConnectedSocket(SocketData socketData)
    {
        lock (connectedSockets)
        {
            // The indexer replaces an earlier entry with the same progId rather than throwing.
            connectedSockets[socketData.progId] = socketData;
        }

        // A config already saved is applied at once, so a newly connected socket needs no new
        // reply to be initialized.
        var configString = DbUtil.GetSocketConfig();
        if (configString != null)
            InitSocket(socketData.progId, configString);
    }

    private void SendSmartInfoMsg(string progId)
    {
        if (!messenger.IsConnected()) return;
        
        messenger.SendMessageBlocking(GetSmartInfoMsg(connectedSockets[progId]));
        Log.D(TAG, "sending smart info msg");
    }

    private void OnSmartInfoMsg(object? sender, SmartInfoMsg smartInfoMsg)
    {
        Log.D(TAG, "xtSocket config received: " + smartInfoMsg?.outputJson);
        // A null config is stored as an empty string, and it is saved before InitSocket so sockets
        // registered later can pick it up.
        DbUtil.SetSocketConfig(smartInfoMsg?.outputJson ?? "");
        InitSocket(smartInfoMsg?.packageName, smartInfoMsg?.outputJson);
    }

    private void InitSocket(string? packageName, string? configString)
    {
        // A blank config is parsed as an empty JSON object. A package not connected yet gets the
        // saved config once it connects. isInitialized is set even when socket is null.
        SocketData? socketData;
        // The lock covers only the lookup; the socket's Init call runs outside it.
        lock (connectedSockets)
            if (packageName == null || !connectedSockets.TryGetValue(packageName, out socketData)) return;
        socketData.socket?.Init(JObject.Parse(string.IsNullOrWhiteSpace(configString) ? "{}" : configString));
        socketData.isInitialized = true;
    }

    private static SocketData GetSocketData(Socket socketInfo, IBatteryInfo batteryInfo)
    {
        var socketData = new SocketData(socketInfo.ProgId, batteryInfo);
        // For example, Type "usb", Host "h1" and Name "s0" give "usb.h1.s0".
        socketData.socketName = socketInfo.Type + "." + socketInfo.Host + "." + socketInfo.Name;
        return socketData;
    }

    private static SmartInfoMsg GetSmartInfoMsg(SocketData socketInfo)
    {
        var outputJson = socketInfo.socket.GetInfo(SmartBatteryCollector.GetBatteryDataRequest());
        return new SmartInfoMsg
        {
            deviceId = McUtils.GetDeviceId(),
            offset = (int)DateTimeOffset.Now.Offset.TotalMinutes,
            packageName = socketInfo.progId,
            versionCode = Util.GetXSightVersionCode(),
            inputJson = outputJson?.GetValue("btyInfo")?.ToString() ?? "",
            time = Util.GetCurrentTimeMillis
        };
    }

    public void Stop()
    {
        EventBus.SmartInfoMsgReceivers -= OnSmartInfoMsg;
    }
}
