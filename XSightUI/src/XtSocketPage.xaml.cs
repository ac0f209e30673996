using DataStore.Utils;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using XSightUI.ViewModel;

namespace XSightUI
{
    /// <summary>
    /// The smart-battery socket and its batteries, asked from the agent each time the page opens.
    /// </summary>
    public sealed partial class XtSocketPage : Page
    {
        private const string TAG = "XtSocketPage";

        private readonly AgentStatusViewModel agentStatusViewModel = AgentStatusViewModel.instance;
        private readonly XtSocketViewModel xtSocketViewModel = XtSocketViewModel.instance;

        public XtSocketPage()
        {
            InitializeComponent();
            // The page is cached and reused, so the constructor runs once and the refresh happens
            // in OnNavigatedTo.
            NavigationCacheMode = NavigationCacheMode.Enabled;
            Log.D(TAG, "XtSocketPage initialised");
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Runs on every visit, back navigation included; the last reply stays shown until the
            // new one arrives.
            XtSocketViewModel.RequestXtSocketData();
        }

        private void btn_back_click(object sender, RoutedEventArgs e)
        {
            Frame.GoBack();
        }
    }
}
