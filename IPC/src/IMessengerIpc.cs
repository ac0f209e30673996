/*
 * Common contract for a messaging endpoint that connects, sends strings and reports connection
 * changes and received messages.
 */
using System;
using System.Threading.Tasks;

namespace IPC
{
    public interface IMessengerIpc : IDisposable
    {
        event EventHandler<bool> MessengerConnected;
        event EventHandler<MessageReceivedEventArgs> MessageReceived;

        Task StartOrConnect();
        void Send(string message);
        void Stop();
    }
}
