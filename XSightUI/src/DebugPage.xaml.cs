/*
 * Provides debug actions: sending check-in and cook-and-send commands to the agent, opening the
 * database tables page, and saving or uploading debug logs. Log work runs on a background task,
 * while progress-bar and button updates are marshalled back to the UI thread through the page's
 * DispatcherQueue. Each log button is disabled on click and re-enabled by HideProgressBar once its
 * task finishes. The view-database button stays disabled until OnNavigatedTo runs again when the
 * user returns.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using DataStore.Utils;
using IPC;
using XSightUI.IpcMessenger;
using XSightUI.Utils;
using XSightUI.ViewModel;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace XSightUI
{
    public sealed partial class DebugPage : Page
    {
        private const string TAG = "DebugPage";
        private readonly AgentStatusViewModel agentStatusViewModel = AgentStatusViewModel.instance;
        
        public DebugPage()
        {
            InitializeComponent();
            // Caching keeps this page instance alive when TablesPage navigates back, so its
            // controls and state survive the round trip.
            NavigationCacheMode = NavigationCacheMode.Enabled;
            Log.D(TAG, "DebugPage initialised");
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Undoes the disable from btn_viewdb_click when the user comes back, so the database
            // can be opened again.
            btn_viewdb.IsEnabled = true;
        }

        private void btn_back_click(object sender, RoutedEventArgs e)
        {
            this.Frame.GoBack();
        }

        private void btn_cook_click(object sender, RoutedEventArgs e)
        {   
            // Send command message to Agent
            PipeMessenger.instance.Send(new AgentCommand(IpcStrings.COOK_AND_SEND_MSG));
            ToastUtil.SendNotification(Util.GetResourceString("toast_cook_title"), Util.GetResourceString("toast_cook_message"), null);
            Log.D(TAG, "Cook and Send action Initiated: Notification Send");
        }

        private void btn_viewdb_click(object sender, RoutedEventArgs e)
        {
            // Disabled before navigating so a second click can't start another navigation to
            // TablesPage.
            btn_viewdb.IsEnabled = false;
            Frame.Navigate(typeof(TablesPage), null,
                new Microsoft.UI.Xaml.Media.Animation.DrillInNavigationTransitionInfo());
            Log.D(TAG, "View DB");
        }

        private void btn_savelog_click(object sender, RoutedEventArgs e)
        {
            btn_savelog.IsEnabled = false;
            ShowProgressBar("Downloading...");
            // Compressing logs runs off the UI thread, so any UI change from inside this task must
            // go through the dispatcher helpers below.
            Task.Run(() =>
            {
                // compress logs
                Reporter reporter = new Reporter(agentStatusViewModel.agentProvider.statusMsg);
                // On success, clicking the toast opens Explorer with the saved zip selected. On
                // failure, a plain toast is shown with no click action.
                if (reporter.SaveDebugLogs())
                {
                    // Send notification
                    ToastUtil.SendNotification(Util.GetResourceString("toast_download_success_title"), 
                        Util.GetResourceString("toast_downloaded_message"), (notification, o) =>
                    {
                        // The zip path is read when the user clicks the notification, not when the
                        // toast is sent.
                        String? zipPath = reporter.GetZipPath();
                        // Locate saved path to the end user on clicking on notification
                        Process.Start("explorer.exe", "/select,\"" + zipPath + "\"");
                    });
                    Log.D(TAG, "Logs saved: Notification Send");
                }
                else
                {
                    // Send notification
                    ToastUtil.SendNotification(Util.GetResourceString("toast_download_fail_title"), Util.GetResourceString("toast_download_fail_message"), null);
                    Log.D(TAG, "Logs not saved: Notification Send");
                }

                // Reached from both branches, so the save button is re-enabled whether or not the
                // logs were saved.
                HideProgressBar(btn_savelog);
            });
        }

        private void btn_checkin_click(object sender, RoutedEventArgs e)
        {
            // Send command message to Agent
            PipeMessenger.instance.Send(new AgentCommand(IpcStrings.CHECKIN_MSG));
            ToastUtil.SendNotification(Util.GetResourceString("toast_checkin_title"), Util.GetResourceString("toast_checkin_message"), null);
            Log.D(TAG, "Check In action Initiated: Notification Send");
        }

        private void btn_sendlog_click(object sender, RoutedEventArgs e)
        {
            btn_sendlog.IsEnabled = false;
            ShowProgressBar("Uploading...");
            Task.Run(() =>
            {
                // Send debug Logs to server
                Reporter reporter = new Reporter(agentStatusViewModel.agentProvider.statusMsg);
                // The upload runs on this background thread, and the button is re-enabled once
                // this call returns.
                reporter.SendDebugLogs();

                HideProgressBar(btn_sendlog);
            });
        }

        private void ShowProgressBar(string loadingText)
        {
            // Enqueued on the page's dispatcher so this can be called from the background tasks
            // above.
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
            {
                progressBar.Show(loadingText, MainGrid);
            });

        }

        private void HideProgressBar(Button clickedButton)
        {
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
            {
                // Re-enables whichever button started the work, pairing with the disable in its
                // click handler.
                clickedButton.IsEnabled = true;
                progressBar.Hide(MainGrid);
            });
        }
    }
}
