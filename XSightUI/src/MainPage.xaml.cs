/*
 * Fills a status page from the agent's latest status message and keeps it current. The constructor
 * writes the headers and a first snapshot, then subscribes one refresh handler to change
 * notifications from AgentStatusViewModel and PipeMessenger, so any raised property rewrites every
 * field. Long presses on three stacks drill into the debug, log-configuration and socket pages,
 * and the socket page opens only while a socket version is known. A tap on the status bar sends a
 * connect command when the bar reads disconnected. The live-view button is re-evaluated on each
 * visit from whether live view is active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DataStore.Utils;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Windows.Networking.Connectivity;
using XSightUI.IpcMessenger;
using XSightUI.UI;
using XSightUI.Utils;
using XSightUI.ViewModel;

namespace XSightUI
{
    public sealed partial class MainPage : Page
    {
        private const string TAG = "MainPage";

        /// <summary>
        /// Kept in fields for the page's lifetime. Each is built with 5000 and 3 in
        /// SetLongPressProperty and raises its own *_LongPressDetected handler.
        /// </summary>
        private LongPressListener agent_longPress;
        private LongPressListener config_longPress;
        private LongPressListener socket_longPress;

        private readonly AgentStatusViewModel agentStatusViewModel = AgentStatusViewModel.instance;
        private readonly LiveViewModel liveViewModel = LiveViewModel.instance;
        public OrientationViewModel orientationViewModel = OrientationViewModel.instance;
        /// <summary>
        /// Read once when the page is built. ShowAgentStatus indexes it by the manufacturer and
        /// model keys, and a Dictionary indexer throws on a missing key.
        /// </summary>
        private readonly Dictionary<string, string> systemDetails = Util.GetSystemDetails();

        public MainPage()
        {
            this.InitializeComponent();
            // Required caching keeps this instance when the user returns from the drill-in pages,
            // so the constructor does not run again and its subscriptions stay attached; per-visit
            // state is refreshed in OnNavigatedTo.
            NavigationCacheMode = NavigationCacheMode.Required;
            // Must follow InitializeComponent, because the listeners attach to stack elements that
            // it creates.
            SetLongPressProperty();
            ShowHeaders();
            ShowAgentStatus();
            // Both sources share one handler, which ignores the event args and redraws the whole
            // page.
            agentStatusViewModel.PropertyChanged += OnAgentStatusChanged;
            PipeMessenger.instance.PropertyChanged += OnAgentStatusChanged;

            Log.D(TAG, "MainPage initialised");
            // Called once per page instance, since the cached page is not constructed again on
            // return.
            LiveViewModel.RequestLiveViewData();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Re-evaluated on every visit because the button disables itself before navigating to
            // LiveViewPage; on return it is enabled again only while live view is active.
            lv_details_button.IsEnabled = liveViewModel.liveViewProvider.liveViewData.isLiveViewActive;
        }

        private void ShowHeaders()
        {
            txt_device_header.Text = Util.GetResourceString("device_header");
            txt_agent_version_header.Text = Util.GetResourceString("agent_version_header");
            txt_config_header.Text = Util.GetResourceString("config_header");
            txt_comm_header.Text = Util.GetResourceString("comm_header");
            txt_socket_header.Text = Util.GetResourceString("socket_header");
            txt_live_view_header.Text = Util.GetResourceString("live_view_header");
        }

        private void OnAgentStatusChanged(object? sender, PropertyChangedEventArgs e)
        {
            ShowAgentStatus();
        }

        /// <summary>
        /// Writes the details and the status bar from the agent's latest status. Runs on the UI
        /// thread: AgentStatusViewModel and PipeMessenger raise their changes there.
        /// </summary>
        private void ShowAgentStatus()
        {
            var statusMsg = agentStatusViewModel.agentProvider.statusMsg;

            txt_device_name.Text = string.Format(Util.GetResourceString("device_name"), Util.defaultIfEmpty(statusMsg.mcDeviceName, Util.NOT_AVAILABLE));
            // Example: an empty manufacturer and model "X1" give " X1", trimmed to "X1". If both
            // are empty, the single space trims to an empty string, so UNKNOWN is shown.
            txt_device_model.Text = string.Format(Util.GetResourceString("device_model"),
                Util.defaultIfEmpty($"{systemDetails[Util.DEVICE_MANUFACTURER]} {systemDetails[Util.SYSTEM_MODEL]}".Trim(), Util.UNKNOWN));
            txt_device_os.Text = string.Format(Util.GetResourceString("device_os"), Util.defaultIfEmpty(statusMsg.osVersion, Util.NOT_AVAILABLE));

            txt_agent_version_name.Text = Util.defaultIfEmpty(statusMsg.agentVersion, Util.NOT_AVAILABLE);

            txt_server_name.Text = string.Format(Util.GetResourceString("server_name"), Util.defaultIfEmpty(statusMsg.xsightServerAddress, Util.NOT_AVAILABLE));
            txt_connected_server_name.Text = string.Format(Util.GetResourceString("connected_server_name"), Util.defaultIfEmpty(statusMsg.xsightConnectedServer, Util.NOT_AVAILABLE));
            txt_profile_name.Text = string.Format(Util.GetResourceString("profile_name"), Util.defaultIfEmpty(statusMsg.xsightProfileName, Util.NOT_AVAILABLE));
            txt_config_delivery.Text = string.Format(Util.GetResourceString("config_delivery"), Util.GetDeliverySourceString(statusMsg.deliverySource));

            // The connection type needs an internet profile, which is missing when offline.
            txt_comm_status.Text = statusMsg.isConnected && NetworkInformation.GetInternetConnectionProfile() != null
                ? Util.GetCommConnectedStatusString()
                : Util.GetResourceString("disconnected");
            txt_last_upload.Text = string.Format(Util.GetResourceString("last_upload"), Util.defaultIfEmpty(statusMsg.lastUpload, Util.NOT_AVAILABLE));

            // A null or empty socket version is the only signal that no socket is present; the
            // same test gates the socket long press.
            txt_socket_status.Text = Util.GetResourceString(string.IsNullOrEmpty(statusMsg.socketVersion) ? "socket_not_connected" : "socket_connected");
            txt_socket_version.Text = string.Format(Util.GetResourceString("socket_version"), Util.defaultIfEmpty(statusMsg.socketVersion, Util.NOT_AVAILABLE));

            // "disconnected" here is what the tap on the status bar checks before it reconnects.
            if (!PipeMessenger.instance.IsConnected)
            {
                // The pipe to the agent is down, so there is nothing to reconnect and the
                // reconnect label is blanked.
                txt_connection_status.Text = Util.GetResourceString("agent_not_running");
                btn_reconnect.Text = string.Empty;
            }
            else if (!statusMsg.isConnected)
            {
                txt_connection_status.Text = Util.GetResourceString("disconnected");
                btn_reconnect.Text = Util.GetResourceString("reconnect");
            }
            else
            {
                // The agent is connected but not yet authenticated, so "authenticating" is shown
                // until isAuthenticated becomes true.
                txt_connection_status.Text = Util.GetResourceString(statusMsg.isAuthenticated ? "connected" : "authenticating");
                btn_reconnect.Text = string.Empty;
            }
        }

        private void SetLongPressProperty()
        {
            agent_longPress = new LongPressListener(5000, 3);
            agent_longPress.Attach(stack_version);
            agent_longPress.LongPressDetected += Agent_longPress_LongPressDetected;

            config_longPress = new LongPressListener(5000, 3);
            config_longPress.Attach(stack_configuration_details);
            config_longPress.LongPressDetected += Config_longPress_LongPressDetected;

            socket_longPress = new LongPressListener(5000, 3);
            socket_longPress.Attach(stack_socket_details);
            socket_longPress.LongPressDetected += Socket_longPress_LongPressDetected;
        }

        private void grd_status_pointer_pressed(object sender, PointerRoutedEventArgs e)
        {
            // Compares against the localized text rather than a flag. In the other states the tap
            // does nothing, and the reconnect label is empty there.
            if (txt_connection_status.Text == Util.GetResourceString("disconnected"))
            {
                PipeMessenger.instance.Send(new IPC.AgentCommand(IPC.IpcStrings.CONNECT_MSG));
                ToastUtil.SendNotification(Util.GetResourceString("toast_reconnection_title"), Util.GetResourceString("toast_reconnection_message"), null);
                Log.D(TAG, "Reconnection request send.");
            }
        }

        private void Agent_longPress_LongPressDetected(object sender, EventArgs e)
        {
            // Queued onto the page's DispatcherQueue so that Frame.Navigate runs on the UI thread,
            // whichever thread raises the event. The result of TryEnqueue is not checked.
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
            {
                Frame.Navigate(typeof(DebugPage), null, new DrillInNavigationTransitionInfo());
            });
        }

        private void Config_longPress_LongPressDetected(object sender, EventArgs e)
        {
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
            {
                Frame.Navigate(typeof(LogConfigurationPage), null, new DrillInNavigationTransitionInfo());
            });
        }

        private void Socket_longPress_LongPressDetected(object sender, EventArgs e)
        {
            // Drills in only while a socket version is reported, which matches the
            // "socket_connected" text chosen in ShowAgentStatus.
            if (!string.IsNullOrEmpty(agentStatusViewModel.agentProvider.statusMsg.socketVersion))
            {
                DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
                {
                    Frame.Navigate(typeof(XtSocketPage), null, new DrillInNavigationTransitionInfo());
                });
            }
        }

        private void lv_details_button_click(object sender, RoutedEventArgs routedEventArgs)
        {
            // Disabled before navigating so that repeated clicks cannot start another navigation;
            // OnNavigatedTo restores it on return.
            lv_details_button.IsEnabled = false;
            Frame.Navigate(typeof(LiveViewPage), null, new DrillInNavigationTransitionInfo());
        }
    }
}
