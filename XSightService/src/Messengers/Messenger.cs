/*
 * Public wrapper that forwards every call to a CommMessenger created in its constructor.
 * Constructing it therefore registers the message types and loads the server list. After Dispose
 * releases the client, Connect can still be called and builds a new one.
 */
using System.Collections.Generic;
using XSightService.Messengers.Messages;

namespace XSightService.Messengers
{
    public sealed class Messenger : System.IDisposable
    {
        private readonly BaseMessenger baseMessenger;
        public Messenger()
        {
            baseMessenger = new CommMessenger();
        }
        public void Connect()
        {
            baseMessenger.Connect();
        }
        public void Disconnect()
        {
            baseMessenger.Disconnect();
        }
        public void Dispose()
        {
            baseMessenger.Dispose();
            System.GC.SuppressFinalize(this);
        }
        public bool IsConnected()
        {
            return baseMessenger.isConnected;
        }
         
        public bool IsAuthenticated()
        {
            return baseMessenger.isAuthenticated;
        }

        public void SendMessage(BaseXSightMsg baseXSightMsg)
        {
            baseMessenger.SendMessage(baseXSightMsg);
        }

        public void SendMessageBlocking(BaseXSightMsg baseXSightMsg)
        {
            baseMessenger.SendMessageBlocking(baseXSightMsg);
        }

        public void AddServerAddress(List<string> servers)
        {
            baseMessenger.AddServerAddress(servers);
        }
    }
}
