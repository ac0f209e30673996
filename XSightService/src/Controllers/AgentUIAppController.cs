/*
 * Connects the service to a UI client over the named pipe "xsight-ui-application-pipe". Text
 * commands from the client are parsed and handed to the IXSightController, and status, live-view
 * and socket snapshots are serialized to JSON and sent back over the same pipe. Start hooks the
 * pipe and EventBus events before StartOrConnect, so a client that connects right away is already
 * handled, and Stop removes the same handlers and disposes the pipe. Status pushes go through the
 * EventBus, and the status receiver sends only while ipcConnected is true.
 */
using System.Linq;
using DataStore.Utils;
using IPC;
using IPC.NamedPipes;
using Newtonsoft.Json;
using Windows.Networking.Connectivity;
using XSightService.Interfaces;
using XSightService.Managers;
using Thread = System.Threading.Thread;

namespace XSightService.Controllers;

internal class AgentUIAppController
{
    private const string TAG = nameof(AgentUIAppController);
    private readonly IMessengerIpc ipcMessenger;
    private IXSightController controller;
    /// <summary>
    /// Set only from the pipe's connected callback and read by both EventBus receivers, so bus
    /// events that arrive with no client attached send nothing.
    /// </summary>
    private bool ipcConnected;

    public AgentUIAppController(IXSightController xsightController)
    {
        ipcMessenger = new PipeServer("xsight-ui-application-pipe");
        controller = xsightController;
    }

    public void Start()
    {
        ipcMessenger.MessageReceived += OnUserCommands;
        ipcMessenger.MessengerConnected += OnUserConnected;

        EventBus.AgentStatusChangeReceivers += AgentStatusChangedReceiver;
        EventBus.LiveViewMsgChangeReceivers += LiveViewMsgChangeReceivers;
        NetworkInformation.NetworkStatusChanged += NetworkInformation_NetworkStatusChanged;

        ipcMessenger.StartOrConnect();
    }

    /// <summary>
    /// A connectivity change posts a status message, so a connected client gets a freshly built
    /// status.
    /// </summary>
    private void NetworkInformation_NetworkStatusChanged(object sender)
    {
        EventBus.Post(new AgentStatusMsg());
    }

    /// <summary>
    ///     Gets called from the client connected / disconnected.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="isConnected"></param>
    private void OnUserConnected(object sender, bool isConnected)
    {
        Log.D(TAG, "OnUserConnected " + isConnected);
        ipcConnected = isConnected;
        if (isConnected)
        {
            // A newly connected client gets the current status at once, without having to request
            // it.
            EventBus.Post(new AgentStatusMsg());
        }
    }

    /// <summary>
    ///     Process the commands sent from the ui client.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="msg"></param>
    private void OnUserCommands(object sender, MessageReceivedEventArgs msg)
    {
        // Commands that match no case below fall through the switch and are ignored.
        var agentCommand = AgentCommand.Parse(msg.message);
        Log.D(TAG, "command received - " + agentCommand.command);
        Thread thread;
        switch (agentCommand.command)
        {
            case IpcStrings.CONNECT_MSG:
                // Connect runs on a background thread so the pipe's receive callback is not held
                // up. Being a background thread, it does not keep the process alive at shutdown.
                thread = new Thread(controller.Connect);
                thread.IsBackground = true;
                thread.Start();
                break;
            case IpcStrings.CHECKIN_MSG:
                // CheckIn and ManualCook run synchronously on the thread that raised
                // MessageReceived.
                controller.CheckIn();
                break;
            case IpcStrings.COOK_AND_SEND_MSG:
                controller.ManualCook();
                break;
            case IpcStrings.AGENT_STATUS_REQUEST_MSG:
                // The reply is not sent here. It goes out through AgentStatusChangedReceiver,
                // which sends only while ipcConnected is true.
                EventBus.Post(new AgentStatusMsg());
                break;
            case IpcStrings.LIVE_VIEW_MSG:
                // Replies directly, without the ipcConnected check used for bus-driven updates.
                SendLiveViewMsg();
                break;
            case IpcStrings.SET_LOG_LEVEL when !string.IsNullOrEmpty(agentCommand.parameters.FirstOrDefault()):
                // Only the first parameter is used. The command without a level is ignored.
                Log.SetLogLevel(agentCommand.parameters.First());
                break;
            case IpcStrings.XTSOCKET_MSG:
                SendXtSocketMsg();
                break;
        }
    }

    /// <summary>
    /// The event payload is ignored, and the status sent is rebuilt from the controller each time.
    /// </summary>
    private void AgentStatusChangedReceiver(object sender, AgentStatusMsg e)
    {
        if (ipcConnected)
        {
            var statusMsg = controller.GetAgentStatusMsg();
            ipcMessenger.Send(JsonConvert.SerializeObject(statusMsg));
        }
    }

    private void LiveViewMsgChangeReceivers(object sender, LiveViewUiMsg e)
    {
        if (ipcConnected)
        {
            SendLiveViewMsg();
        }
    }

    private void SendLiveViewMsg()
    {
        ipcMessenger.Send(JsonConvert.SerializeObject(controller.GetLvUiMsg()));
    }

    private void SendXtSocketMsg()
    {
        ipcMessenger.Send(JsonConvert.SerializeObject(controller.GetXtSocketMsg()));
    }

    public void Stop()
    {
        ipcMessenger.MessageReceived -= OnUserCommands;
        ipcMessenger.MessengerConnected -= OnUserConnected;
        // Handlers are detached before the pipe is disposed, so no command or connect callback
        // reaches this instance during teardown.
        ipcMessenger.Dispose();

        EventBus.AgentStatusChangeReceivers -= AgentStatusChangedReceiver;
        EventBus.LiveViewMsgChangeReceivers -= LiveViewMsgChangeReceivers;
        NetworkInformation.NetworkStatusChanged -= NetworkInformation_NetworkStatusChanged;
    }
}
