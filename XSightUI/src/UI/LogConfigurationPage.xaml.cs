/*
 * Lets the user view and change the logging level. The constructor fills a dropdown with every
 * Serilog LogEventLevel and selects the level stored in the settings database. When the selection
 * changes to a different level, a SET_LOG_LEVEL command carrying the level's name is sent over the
 * IPC pipe messenger.
 */
using DataStore.Utils;
using IPC;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Navigation;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using XSightUI.Utils;

namespace XSightUI.UI
{
    public sealed partial class LogConfigurationPage : Page
    {
        private const string TAG = "LogConfigurationPage";

        public LogConfigurationPage()
        {
            this.InitializeComponent();
            // Enabled caching means returning to the page normally reuses this instance instead of
            // rerunning the constructor and the level lookup.
            NavigationCacheMode = NavigationCacheMode.Enabled;

            Log.D(TAG, "LogConfigurationPage initialised");
            ShowCurrentLogLevel();
        }

        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            this.Frame.GoBack();
        }

        /// <summary>
        /// If the stored text isn't a valid level name, TryParse fails and no item is selected; a
        /// missing setting reads as Debug.
        /// </summary>
        private void ShowCurrentLogLevel()
        {
            // Populate the selector
            log_dropdown_btn.ItemsSource = Enum.GetValues(typeof(LogEventLevel));

            // Set the selected item to current active log level
            log_dropdown_btn.SelectedItem = Enum.TryParse(Util.GetLogLevel(), out LogEventLevel level) ? level : null;
        }

        /// <summary>
        /// If this handler fires when ShowCurrentLogLevel selects the stored level, the comparison
        /// below makes it send nothing.
        /// </summary>
        private void log_dropdown_btn_SelectionChanged(Object sender, EventArgs e)
        {
            // The items are LogEventLevel values; ToString gives the level's name.
            var selectedValue = log_dropdown_btn.SelectedItem?.ToString() ?? Util.GetLogLevel();

            // dont send request to agent if it's the same level
            if (Util.GetLogLevel() != selectedValue)
            {
                var command = new AgentCommand(IpcStrings.SET_LOG_LEVEL)
                {
                    parameters = new List<string>() { selectedValue }
                };

                IpcMessenger.PipeMessenger.instance.Send(command);
            }
        }
    }
}
