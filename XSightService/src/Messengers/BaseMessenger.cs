/*
 * Defines the contract each messenger implements (connect, send, disconnect, dispose, connection
 * state) and the setup they share. Init registers the XSight message types with MessageFactory and
 * then loads the configured server addresses into the ConnectionHandler singleton, so a subclass
 * must call Init before it connects.
 */
using System.Collections.Generic;
using DataStore.Utils;
using Dratavo.Comm.Protocol;
using XSightService.Messengers.Messages;
using XSightService.Utils;

namespace XSightService.Messengers
{
    public abstract class BaseMessenger
    {
        private const string TAG = nameof(BaseMessenger);
        public abstract bool isConnected { get; }
        
        public bool isAuthenticated { get; set; } = false;
        public abstract void Connect();
        public abstract void SendMessage(BaseXSightMsg message);
        
        public abstract void SendMessageBlocking(BaseXSightMsg message);
        public abstract void Disconnect();
        public abstract void Dispose();

        /// <summary>
        /// Merges the addresses into the shared ConnectionHandler map at priority 0, overwriting
        /// the priority of any address already there.
        /// </summary>
        public void AddServerAddress(List<string> servers)
        {
            ConnectionHandler.instance.SetServerList(servers);
        }
        
        protected virtual void Init()
        {
            Log.D(TAG, "init");
            RegisterMessages();
            ConnectionHandler.instance.SetServerList(CommUtils.GetServerAddress());
        }

        private static void RegisterMessages()
        {
            MessageFactory.Register(typeof(CommPulseMsg), true);
            MessageFactory.Register(typeof(DeviceConnectMsg), true);
            MessageFactory.Register(typeof(DeviceInfoMsg), true);
            MessageFactory.Register(typeof(CookedDataMsg), true);
            MessageFactory.Register(typeof(WatchlistNoticeMsg), true);
            MessageFactory.Register(typeof(SmartInfoMsg), true);
            MessageFactory.Register(typeof(DeviceMuxMsg), true);
        }
    }
}
