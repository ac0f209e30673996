using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Navigation;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using DataStore.Constants;
using DataStore.Utils;
using Microsoft.Windows.AppLifecycle;
using XSightUI.Utils;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace XSightUI
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : Application
    {
      private MainWindow window = null!;
      private const string UI_INSTANCE_KEY = "dratavo-xsight-ui";
      private const string TAG = "XSight UI";

      /// <summary>
      ///     Initializes the singleton application object.  This is the first line of authored code
      ///     executed, and as such is the logical equivalent of main() or WinMain().
      /// </summary>
      public App()
      {
          InitializeComponent();
          Current.UnhandledException += GlobalException.UnhandledExceptionHandler;
          Log.Init(Constant.PATH_LOG_UI);
          Log.D(TAG, "UI started...");
      }

      /// <summary>
      /// Invoked when the application is launched normally by the end user.  Other entry points
      /// will be used such as when the application is launched to open a specific file.
      /// </summary>
      /// <param name="args">Details about the launch request and process.</param>
      protected override async void OnLaunched(LaunchActivatedEventArgs args)
      {
        // Must finish before any window is created, so a second copy exits without ever showing a
        // window.
        await CheckSingleInstanceAsync();
        window = new MainWindow();
        window.CenterOnScreen();
        // Minimum size is set after construction and before Activate so the first layout already
        // respects it.
        window.MinHeight = 560;
        window.MinWidth = 840;
        window.Activate();
      }

      /// <summary>
      /// Only one process can own the key; any later process hands its activation to the owner and
      /// ends itself.
      /// </summary>
      private static async Task CheckSingleInstanceAsync()
      {
        var instance = AppInstance.FindOrRegisterForKey(UI_INSTANCE_KEY);
        // Looked up before the check so the owner's window can be raised if this copy turns out to
        // be a duplicate.
        var process = WindowHelper.GetRunningProcessById((int)instance.ProcessId);
        if (!instance.IsCurrent)
        {
          AppActivationArguments? args = AppInstance.GetCurrent().GetActivatedEventArgs();
          // Passes this launch's arguments to the running copy before this process is killed.
          await instance.RedirectActivationToAsync(args); 
          WindowHelper.BringWindowToFront(process);
          // Kill skips normal shutdown, so nothing after this runs in a duplicate copy.
          Process.GetCurrentProcess().Kill();
        }
      }
      
    }
}
