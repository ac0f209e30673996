using System;
using System.ComponentModel;
using System.Threading.Tasks;
using DataStore.Utils;
using IPC;
using IPC.NamedPipes;
using Microsoft.UI.Dispatching;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using XSightUI.ViewModel;

namespace XSightUI.IpcMessenger
{
    /// <summary>
    /// Owns the UI end of the agent's pipe. A pipe client cannot reconnect, so every reconnect
    /// builds a new one. Replies are handed to the view models on the UI thread.
    /// </summary>
    public class PipeMessenger : INotifyPropertyChanged
    {
        private const string TAG = "PipeMessenger";
        private const int RECONNECT_DELAY_MS = 1000;

        private static readonly object LOCK_OBJECT = new object();
        private static PipeMessenger? pipeMessenger;

        private readonly DispatcherQueue dispatcherQueue;
        private PipeClient? pipeClient;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Created on first use, which is on the UI thread, so the dispatcher found there is the
        /// UI's.
        /// </summary>
        public static PipeMessenger instance
        {
            get
            {
                lock (LOCK_OBJECT)
                {
                    if (pipeMessenger == null)
                    {
                        pipeMessenger = new PipeMessenger();
                    }
                    return pipeMessenger;
                }
            }
        }

        public bool IsConnected { get; private set; }

        private PipeMessenger()
        {
            dispatcherQueue = DispatcherQueue.GetForCurrentThread();
            Connect();
        }

        public void Send(AgentCommand command)
        {
            if (!IsConnected || pipeClient == null)
            {
                Log.D(TAG, "Agent not connected, command dropped: " + command.command);
                return;
            }
            Log.D(TAG, "Sending command: " + command);
            pipeClient.Send(command.ToString());
        }

        /// <summary>
        /// StartOrConnect waits until the agent's pipe server accepts; it runs off the UI thread,
        /// and so does the read loop it starts.
        /// </summary>
        private async void Connect()
        {
            var client = new PipeClient(IpcStrings.XSIGHT_UI_APP_PIPE);
            client.MessengerConnected += OnMessengerConnected;
            client.MessageReceived += OnMessageReceived;
            pipeClient = client;
            try
            {
                await Task.Run(client.StartOrConnect);
            }
            catch (Exception e)
            {
                Log.E(TAG, "Pipe connect failed: " + e.Message);
                SetConnected(false);
                Reconnect(client);
            }
        }

        private void OnMessengerConnected(object? sender, bool connected)
        {
            // Only the current client's reports count, and only those that change the state.
            if (sender is not PipeClient client || client != pipeClient || IsConnected == connected)
            {
                return;
            }
            Log.D(TAG, "Agent pipe connected: " + connected);
            SetConnected(connected);
            if (connected)
            {
                // Requests made before the pipe was up were dropped. The agent pushes its status
                // on connect itself.
                LiveViewModel.RequestLiveViewData();
            }
            else
            {
                Reconnect(client);
            }
        }

        private async void Reconnect(PipeClient client)
        {
            client.MessengerConnected -= OnMessengerConnected;
            client.MessageReceived -= OnMessageReceived;
            client.Stop();
            await Task.Delay(RECONNECT_DELAY_MS);
            client.Dispose();
            Connect();
        }

        private void SetConnected(bool connected)
        {
            IsConnected = connected;
            dispatcherQueue.TryEnqueue(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsConnected))));
        }

        /// <summary>
        /// Replies carry no type tag, so they are told apart by shape: sessionsDetails is live
        /// view, batteryDetails is the socket, anything else is the agent status.
        /// </summary>
        private void OnMessageReceived(object? sender, MessageReceivedEventArgs e)
        {
            JObject reply;
            try
            {
                reply = JObject.Parse(e.message);
            }
            catch (JsonReaderException ex)
            {
                Log.E(TAG, "Unreadable message from agent: " + ex.Message);
                return;
            }

            if (reply.ContainsKey("sessionsDetails"))
            {
                var liveViewUiMsg = reply.ToObject<LiveViewUiMsg>()!;
                dispatcherQueue.TryEnqueue(() => LiveViewModel.instance.Update(liveViewUiMsg));
            }
            else if (reply.ContainsKey("batteryDetails"))
            {
                var xtSocketMsg = reply.ToObject<XtSocketMsg>()!;
                dispatcherQueue.TryEnqueue(() => XtSocketViewModel.instance.Update(xtSocketMsg));
            }
            else
            {
                var agentStatusMsg = reply.ToObject<AgentStatusMsg>()!;
                dispatcherQueue.TryEnqueue(() => AgentStatusViewModel.instance.Update(agentStatusMsg));
            }
        }
    }
}
