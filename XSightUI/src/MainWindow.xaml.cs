using DataStore.Utils;
using IPC;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Graphics;
using XSightUI.UI;
using XSightUI.Utils;
using XSightUI.ViewModel;

namespace XSightUI
{
    public sealed partial class MainWindow : Window
    {
        private const string TAG = "XSight Window";

        /// <summary>
        /// Set once the startup enrollment and config checks have run, so they never repeat.
        /// </summary>
        private bool startupChecksDone = false;
        private AppWindow appWindow;
        private FileSystemWatcher mcWatcher;
        private readonly DialogBox dialogBox;
        private bool isWindowActivated;

        private readonly AgentStatusViewModel agentStatusViewModel = AgentStatusViewModel.instance;
        private readonly OrientationViewModel orientationViewModel = OrientationViewModel.instance;

        public MainWindow()
        {
            this.InitializeComponent();
            SetupAppWindow();
            dialogBox = new DialogBox(this);
            Activated += MainWindow_Activated;
        }

        private void MainWindow_Activated(object sender, WindowActivatedEventArgs args)
        {
            // Activated fires each time the window gains or loses focus. This flag limits the
            // first-time setup to a single run, so handlers are never subscribed twice.
            if (!isWindowActivated)
            {
                isWindowActivated = true;
                // Subscribed only after activation, so orientation updates begin once the window
                // is shown.
                SizeChanged += OnWindowSizeChanged;
                SetupMobiControl();
                AgentStatusViewModel.RequestAgentStatus();
                Log.D(TAG, "MainWindow initialised");
                //Workaround for first time splash screen not showing issue.
                ShowSplashImage();
            }
        }

        private void OnWindowSizeChanged(object sender, WindowSizeChangedEventArgs args)
        {
            orientationViewModel.UpdateLayout(args);
        }

        private void SetupAppWindow()
        {
            // appWindow is used below without a null check, so this lookup must succeed.
            this.appWindow = GetAppWindowForCurrentWindow();
            if (this.appWindow?.TitleBar != null)
            {
                SetCustomTitleBar(this.appWindow.TitleBar);
            }
            else
            {
                SetDefaultTitleBar();
            }
            // The 1000x1000 resize that follows makes width and height equal, so the orientation
            // layout starts from a square window.
            this.appWindow.Closing += onAppWindowClosing;
            this.appWindow.Resize(new SizeInt32 { Width = 1000, Height = 1000 });
        }

        public int MinWidth
        {
            get => ((OverlappedPresenter)appWindow.Presenter).PreferredMinimumWidth ?? 0;
            set => ((OverlappedPresenter)appWindow.Presenter).PreferredMinimumWidth = value;
        }

        public int MinHeight
        {
            get => ((OverlappedPresenter)appWindow.Presenter).PreferredMinimumHeight ?? 0;
            set => ((OverlappedPresenter)appWindow.Presenter).PreferredMinimumHeight = value;
        }

        /// <summary>
        /// Centres the window in the work area of the display it is on.
        /// </summary>
        public void CenterOnScreen()
        {
            RectInt32 workArea = DisplayArea.GetFromWindowId(appWindow.Id, DisplayAreaFallback.Nearest).WorkArea;
            appWindow.Move(new PointInt32(workArea.X + (workArea.Width - appWindow.Size.Width) / 2,
                                          workArea.Y + (workArea.Height - appWindow.Size.Height) / 2));
        }

        private void SetCustomTitleBar(AppWindowTitleBar titleBar)
        {
            //App Title: Must be constructed here, seems due to some bug in XAML class constructor in WinUI3, the XAML dynamic resource fetching APIs will not work in XAML class constructor.
            TitleName.Text = Util.GetResourceString("app_name");
            // Content is drawn under the system caption. The caption buttons get a transparent
            // background so the window background shows through.
            appWindow.TitleBar.ExtendsContentIntoTitleBar = true;
            appWindow.TitleBar.ButtonBackgroundColor = (Windows.UI.Color)Application.Current.Resources["transparent"];
            appWindow.TitleBar.ButtonInactiveBackgroundColor = (Windows.UI.Color)Application.Current.Resources["transparent"];
            SetTitleBar(AppTitleBar);
        }

        private void SetDefaultTitleBar()
        {
            //App Title: Must be constructed here, seems due to some bug in XAML class constructor in WinUI3, the XAML dynamic resource fetching APIs will not work in XAML class constructor.
            appWindow.Title = Util.GetResourceString("app_name");
            appWindow.SetIcon(Path.Combine("Images", "xsight_logo.ico"));
            // With no custom title bar, the 32-pixel title row is collapsed so content starts at
            // the top.
            AppBarRowDefinition.Height = new Microsoft.UI.Xaml.GridLength(0); // This hides the AppBar
        }

        private AppWindow GetAppWindowForCurrentWindow()
        {
            IntPtr hWnd = WinRT.Interop.WindowNative.GetWindowHandle(this);
            Microsoft.UI.WindowId myWndId = Microsoft.UI.Win32Interop.GetWindowIdFromWindow(hWnd);
            return AppWindow.GetFromWindowId(myWndId);
        }

        private void SetupMobiControl()
        {
            mcWatcher = McUtils.SetupMC();
            mcWatcher.Created += McEnrolled;
            mcWatcher.Deleted += McUnenrolled;
        }

        private void McEnrolled(object sender, FileSystemEventArgs e)
        {
            // FileSystemWatcher raises events on a worker thread. The dialog and the toast must
            // run on the UI thread, so the work is queued on the window's dispatcher.
            DispatcherQueue.TryEnqueue(() =>
            {
                // Check Device config on MC's backup folder
                if (!ConfigUtil.IsMcConfigSynced())
                {
                    ToastUtil.SendNotification(Util.GetResourceString("no_device_config_title"), Util.GetResourceString("no_device_config_message"), null);
                    Log.D(TAG, "Device configuration not synched: Notification Send");
                }
                dialogBox.Hide();
            });
        }

        private void McUnenrolled(object sender, FileSystemEventArgs e)
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                dialogBox.Show("check_mc_access", "no_mc_access", RootFrame.XamlRoot);
                Log.D(TAG, "No MobiControl dialog box shown");
            });
        }

        private void onAppWindowClosing(object sender, AppWindowClosingEventArgs e)
        {
            Log.D(TAG, "UI Closed");
            // Only the unenroll handler is detached here. The Closing handler is removed only when
            // a watcher exists.
            if (mcWatcher != null)
            {
                mcWatcher.Deleted -= McUnenrolled;
                appWindow.Closing -= onAppWindowClosing;
            }
        }

        /// <summary>
        /// Runs when RootFrame is loaded. After the first complete pass, startupChecksDone makes
        /// later loads return at once. Enrollment is checked first, so the config toast only
        /// appears for an enrolled device. The flag is set only after the awaited delay, so a load
        /// arriving during that delay runs the checks again.
        /// </summary>
        private async void PostConnectionStatusLoad(object sender, RoutedEventArgs e)
        {
            if (startupChecksDone)
            {
                return;
            }
            /// 1. Check Mobicontrol Access
            if (!McUtils.IsMobiControlEnrolled())
            {
                // The delay gives the splash screen time to finish before the dialog appears over
                // the frame.
                await Task.Delay(2000);
                dialogBox.Show("check_mc_access", "no_mc_access", RootFrame.XamlRoot);
                Log.D(TAG, "No MobiControl dialog box shown");
            }
            /// 2. Check Device config on MC's backup folder
            else if (!ConfigUtil.IsMcConfigSynced())
            {
                await Task.Delay(2000);
                ToastUtil.SendNotification(Util.GetResourceString("no_device_config_title"), Util.GetResourceString("no_device_config_message"), null);
                Log.D(TAG, "Device configuration not synched: Notification Send");
            }
            startupChecksDone = true;
        }

        private async void ShowSplashImage()
        {
            // Show splash screen for atleast 2 seconds.
            splash.Visibility = Visibility.Visible;
            // The splash stays up for 2 seconds. Then the main page is navigated into RootFrame.
            await Task.Delay(2000);
            HideSplashImage();
        }

        private void HideSplashImage()
        {
            splash.Visibility = Visibility.Collapsed;
            RootFrame.Navigate(typeof(MainPage));
        }
    }
}
