/*
 * Builds the data grid's column headers by looking up a localized resource string for each
 * SessionDetails property name, then asks the shared LiveViewModel for live data. Each layout pass
 * of the grid shows either the grid or an empty-state border, depending on how many sessions are
 * currently held.
 */
using System;
using System.Collections.Generic;
using IPC.Models;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Serilog;
using XSightUI.Styles;
using XSightUI.ViewModel;
using Application = Microsoft.UI.Xaml.Application;
using Process = System.Diagnostics.Process;
using Task = System.Threading.Tasks.Task;
using Microsoft.UI.Xaml.Data;
using XSightUI.Utils;

namespace XSightUI
{
    public sealed partial class LiveViewPage : Page
    {
        private const string TAG = "LiveViewPage";
        
        private readonly LiveViewModel liveViewModel = LiveViewModel.instance;
        private readonly List<string> headerList = new List<string>();

        public LiveViewPage()
        {
            InitializeComponent();

            // Caching keeps this page instance when navigating back to it, so the constructor's
            // header build and data request are not repeated.
            NavigationCacheMode = NavigationCacheMode.Enabled;
            DataStore.Utils.Log.D(TAG, "LiveViewPage initialised");

            // One column per SessionDetails property, headed by the resource of the same name.
            foreach (var property in typeof(SessionDetails).GetProperties())
            {
                SetColumnHeader(property.Name);
            }

            LiveViewModel.RequestLiveViewData();
        }

        private void btn_back_click(object sender, RoutedEventArgs e)
        {
            Frame.GoBack();
        }
        
        void TableColumn_OnLoaded(object sender, RoutedEventArgs e)
        {
            //  Set property to all column
            TableColumnStyle.SetColumnStyle((TextBlock)sender);
        }

        private void SetColumnHeader(string header)
        {
            // Resource text may hold the two characters backslash and n; these become real line
            // breaks, so a header stored as Start\nTime shows on two lines.
            header = Utils.Util.GetResourceString(header).Replace("\\n", Environment.NewLine);

            headerList.Add(header);
        }

        private void SessionsDataGrid_OnLayoutUpdated(object sender, object e)
        {
            // This runs on every layout pass, so visibility follows the session count. Zero shows
            // only the empty-state border, and any positive count shows only the grid.
            if (liveViewModel.liveViewProvider.liveViewData.getSessionDetails.Count > 0)
            {
                no_active_grid_border.Visibility = Visibility.Collapsed;
                data_grid_border.Visibility = Visibility.Visible;
            }
            else
            {
                no_active_grid_border.Visibility = Visibility.Visible;
                data_grid_border.Visibility = Visibility.Collapsed;
            }
        }
    }
}
