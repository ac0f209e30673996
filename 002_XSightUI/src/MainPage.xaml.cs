using System;
using DataStore.Utils;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using XSightUI.IpcMessenger;
using XSightUI.UI;
using XSightUI.Utils;
using XSightUI.ViewModel;

namespace XSightUI
{
    public sealed partial class MainPage : Page
    {
        private const string TAG = "MainPage";

        private LongPressListener agent_longPress;
        private LongPressListener config_longPress;
        private LongPressListener socket_longPress;

        private readonly AgentStatusViewModel agentStatusViewModel = AgentStatusViewModel.instance;
        private readonly LiveViewModel liveViewModel = LiveViewModel.instance;
        public OrientationViewModel orientationViewModel = OrientationViewModel.instance;

        public MainPage()
        {
            this.InitializeComponent();
            // Required caching keeps one instance, so the constructor, the long-press listeners
            // and the live-view request run once, not on every back navigation.
            NavigationCacheMode = NavigationCacheMode.Required;
            SetLongPressProperty();

            Log.D(TAG, "MainPage initialised");
            LiveViewModel.RequestLiveViewData();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The XAML binding also drives IsEnabled; this re-syncs it because the page is cached
            // and the click handler disables the button before navigating away.
            lv_details_button.IsEnabled = liveViewModel.liveViewProvider.liveViewData.isLiveViewActive;
        }

        private void SetLongPressProperty()
        {
            // Each long press needs the same arguments, 5000 and 3, as the other two sections.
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

        private void stack_status_pointer_pressed(object sender, PointerRoutedEventArgs e)
        {
            // Compares displayed text to the localized resource, so this must stay in step with
            // whatever writes txt_connection_status.
            if (txt_connection_status.Text == Util.GetResourceString("disconnected"))
            {
                PipeMessenger.instance.Send(new IPC.AgentCommand("connect"));
                ToastUtil.SendNotification(Util.GetResourceString("toast_reconnection_title"), Util.GetResourceString("toast_reconnection_message"), null);
                Log.D(TAG, "Reconnection request send.");
            }
        }

        private void Agent_longPress_LongPressDetected(object sender, EventArgs e)
        {
            // Navigation is queued on the page's dispatcher because the long-press event may be
            // raised off the UI thread.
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
            // The socket screen opens only once the agent has reported a socket version; an empty
            // or null version ignores the gesture.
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
            // Disabled first so a second tap during the transition cannot push a second
            // LiveViewPage; OnNavigatedTo restores it on return.
            lv_details_button.IsEnabled = false;
            Frame.Navigate(typeof(LiveViewPage), null, new DrillInNavigationTransitionInfo());
        }
    }
}
