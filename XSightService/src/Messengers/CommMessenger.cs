/*
 * Runs the connection life cycle against an agent server: connecting through ConnectionHandler,
 * authenticating with a device-connect request, and reconnecting after a delay when it fails.
 * Connect builds a fresh CommClient and hands it to ConnectionHandler, which tries servers in
 * priority order and calls HandleCommReconnect back if every one fails. From then on the client's
 * Connected event drives the flow. On connect it sends the device-connect request, and the reply
 * sets isAuthenticated and may trigger a config sync. On disconnect it clears the stored server,
 * resets authentication and schedules a reconnect.
 */
using System;
using DataStore.Utils;
using Newtonsoft.Json;
using Dratavo.Comm.Protocol;
using XSightService.Configuration;
using XSightService.Messengers.Interfaces;
using XSightService.Messengers.Messages;
using XSightService.Messengers.models;
using XSightService.Utils;
using XSightService.Managers;
using XSightService.Model;
using XSightService.Scheduler;
using static XSightService.Utils.Util;

namespace XSightService.Messengers
{
    public class CommMessenger : BaseMessenger, ICommReconnect
    {
        private const string TAG = nameof(CommMessenger);

        private CommClient commClient;
        /// <summary>
        /// Rolling message id, advanced by GetNextId; after the first send it stays within 1..254.
        /// </summary>
        private byte id;
        /// <summary>
        /// Base reconnect wait in milliseconds; it is doubled once more than three failure rounds
        /// have been counted.
        /// </summary>
        private long reconnectDelay= 30000;
        /// <summary>
        /// Failed connection rounds since the last success. Reset to 0 on connect or explicit
        /// Disconnect, and used to pick the reconnect delay.
        /// </summary>
        private int disconnectCount;
        /// <summary>
        /// Time in milliseconds before which a failed authentication reply schedules a retry; set
        /// to now plus 60 seconds on each connection event.
        /// </summary>
        private long authenticationTimeout = 0;
        /// <summary>
        /// In minutes; a config sync request goes out only if the last sync was received at least
        /// this long ago.
        /// </summary>
        public const int CONFIG_SYNC_MSG_SEND_INTERVAL = 10;
        public const long DEFAULT_AUTHENTICATION_DELAY = 60000;


        public CommMessenger()
        {
            Init();
        }

        private void InitCommClient()
        {
            Dispose();

            commClient = new CommClient();
            // Each client gets its own random link name.
            commClient.DataLink.Name = $"XSight-{Guid.NewGuid()}";
            commClient.PulseEnabled = true;
            commClient.Connected += CommClientConnectionReceiver;
        }

        /// <summary>
        /// False whenever no client exists, for example after Dispose.
        /// </summary>
        public override bool isConnected => commClient?.DataLink.IsConnected ?? false;

        public override void Connect()
        {
            Log.D(TAG, "Is Comm connected: " + isConnected);

            if (isConnected == false)
            {
                InitCommClient();
                // If no server accepts, ConnectionHandler calls HandleCommReconnect on this
                // instance.
                ConnectionHandler.instance.Connect(commClient, this);
            }
        }

        public override void Disconnect()
        {
            commClient?.Disconnect();
            // Resets the backoff, so the next failure round starts with the 30-second delay.
            disconnectCount = 0;
        }

        public override void SendMessage(BaseXSightMsg message)
        {
            Log.D(TAG, "SendMessage");
            // The id is taken even when the message is then dropped because there is no
            // connection.
            message.id = GetNextId();
            if (isConnected)
            {
                commClient?.Send(message);
            } 
        }

        public override void SendMessageBlocking(BaseXSightMsg message)
        {
            // Unlike SendMessage, this also requires authentication; when either condition fails
            // the message is logged and dropped without taking an id.
            if (isConnected && isAuthenticated)
            {
                Log.D(TAG, "SendMessageBlocking");
                message.id = GetNextId();
                commClient?.Send(message);
            }
            else
            {
                Log.E(TAG, $"Not able to send data since connected : {isConnected} and authenticated : {isAuthenticated}");
            }
        }

        /// <summary>
        /// Wraps from 254 back to 1: id 254 increments to 255, which is reset to 1, so 0 and 255
        /// are never returned.
        /// </summary>
        private byte GetNextId()
        {
            id++;
            if (id >= 255)
            {
                id = 1;
            }

            return id;
        }

        private void CommClientConnectionReceiver(object sender, bool isConnected)
        {

            Log.D(TAG, "CommClientConnectionReceiver " + isConnected);
            EventBus.Post(new IPC.AgentStatusMsg());

            // Example: a connect at t=0 opens the window until t=60000. A failed reply at t=500
            // schedules a retry at t=60500, and a failed reply to that retry falls outside the
            // window and stops retrying.
            authenticationTimeout = GetCurrentTimeMillis + DEFAULT_AUTHENTICATION_DELAY;

            if (isConnected)
            {
                disconnectCount = 0;
                SendDeviceConnectMsg();
                Log.D(TAG, "Comm client connected");
            }
            else
            {
                // Clears the recorded server so nothing reports a connection to it while
                // disconnected.
                DbUtil.SetConnectedXasServer("");
                Log.D(TAG, "Comm client disconnected");
                isAuthenticated = false;
                EventBus.Post(new CommStatusMsg(this.isConnected, this.isAuthenticated));
                HandleCommReconnect();
            }
        }

        public void HandleCommReconnect()
        {
            Log.D(TAG, "HandleCommReconnect");
            // The count goes up before the delay is chosen, so rounds 1 to 3 wait 30 s and round 4
            // onward waits 60 s.
            disconnectCount++;
            TimeScheduler.instance.ScheduleSingleTimer(new TimerTask(ReconnectComm), GetReconnectDelayTime());
            Log.D(TAG,$"disconnect count is {disconnectCount}, and scheduling reconnect");
            EventBus.Post(new IPC.AgentStatusMsg());
        }

        private long GetReconnectDelayTime()
        {
            return disconnectCount <= 3 ? reconnectDelay : 2 * reconnectDelay;
        }

        private void DeviceConnectMsgReceiver(object sender, DeviceConnectMsg e)
        {
            Log.D(TAG, "DeviceConnectMsgReceiver");
            // Removes itself so each request's reply is handled once.
            EventBus.DeviceConnectMsgReceivers -= DeviceConnectMsgReceiver;
            var authReply = JsonConvert.DeserializeObject<AuthReply>(e.jsonString);
            DbUtil.SetAgentStatus(authReply.status);
            if (authReply.devInfoInserted)
            {
                CommUtils.SetLastDeviceInfo(CommUtils.GetDeviceInfo());
                Log.D(TAG, "device info inserted in server");
            }
            // Only status 1 moves on to the error check; any other status leaves isAuthenticated
            // unchanged and schedules nothing.
            if (authReply.status == 1)
            {
                Log.D(TAG, "xsight agent is compatible, agent status: " + authReply.status);
                // Error codes 0 and 200 both count as success.
                if (authReply.error == 0 || authReply.error == 200 )
                {
                    Log.D(TAG, "agent authentication success");
                    isAuthenticated = true;
                    SendInitMessages();
                    EventBus.Post(new CommStatusMsg(isConnected, isAuthenticated));
                }
                else
                {
                    Log.D(TAG, "agent authentication failed");
                    
                    isAuthenticated = false;
                    if (GetCurrentTimeMillis < authenticationTimeout)
                    {
                        Log.D(TAG, "scheduling authentication retry task");
                        TimeScheduler.instance.ScheduleSingleTimer(new TimerTask(SendDeviceConnectMsg), DEFAULT_AUTHENTICATION_DELAY);
                    }
                }
            }

        }

        private void SendDeviceConnectMsg()
        {
            Log.D(TAG, $"versionCode: {Util.GetXSightVersionCode()}");
            var deviceConnectMsg = CommUtils.GetDeviceConnectMsg();
            // Without a device id nothing is sent, and the request is rescheduled every 60 seconds
            // for as long as the id stays empty.
            if (string.IsNullOrEmpty(deviceConnectMsg.deviceId) == false)
            {
                // Subscribes before sending, so the reply cannot arrive unhandled, and once only,
                // though an earlier request went unanswered.
                EventBus.DeviceConnectMsgReceivers -= DeviceConnectMsgReceiver;
                EventBus.DeviceConnectMsgReceivers += DeviceConnectMsgReceiver;
                SendMessage(deviceConnectMsg);
            }
            else
            {
                Log.D(TAG, "scheduling authentication retry task");
                TimeScheduler.instance.ScheduleSingleTimer(new TimerTask(SendDeviceConnectMsg), DEFAULT_AUTHENTICATION_DELAY);    
            }
        }

        private void SendInitMessages()
        {
            SendConfigSyncMsg();
        }

        private void SendConfigSyncMsg()
        {
            var lastConfigSyncMillis = CommUtils.LastConfigSyncMsgReceivedTime();
            var timeSinceLastConfigSyncInMs = Util.GetCurrentTimeMillis - lastConfigSyncMillis;
            Log.D(TAG, "SendConfigSyncMsg " + timeSinceLastConfigSyncInMs);
            // With the 10-minute interval, a sync received 5 minutes ago sends nothing, while one
            // received 12 minutes ago sends a request.
            if (timeSinceLastConfigSyncInMs >= GetMillisFromMin(CONFIG_SYNC_MSG_SEND_INTERVAL))
            {
                // SendMessageBlocking needs isAuthenticated, which is set just before
                // SendInitMessages runs.
                SendMessageBlocking(XSightConfigManager.GetConfigSyncRequest());
            }
        }



        private void ReconnectComm()
        {
            // A scheduled attempt that fires after the link is back up does nothing.
            if (isConnected)
                return;

            Log.D(TAG, "ReconnectComm");
            DbUtil.SetServerAddress("");
            // Reloads the server list from CommUtils before trying again.
            ConnectionHandler.instance.SetServerList(CommUtils.GetServerAddress());
            Connect();
        }

        /// <summary>
        /// Also runs from InitCommClient, before each new connection attempt; the backoff count is
        /// kept until a connection succeeds.
        /// </summary>
        public override void Dispose()
        {
            if (commClient == null)
                return;

            // Unhooking first means no connection event from the closing client reaches this
            // instance.
            commClient.Connected -= CommClientConnectionReceiver;
            commClient.Disconnect();
            commClient.Dispose();
            commClient = null;
        }

    }
}
