/*
 * Shows a single-button message dialog whose title and body are looked up as resource keys, and
 * can dismiss it again. Show builds a new ContentDialog on each call and keeps it in a field, so
 * Hide acts on the most recently created dialog.
 */
using DataStore.Utils;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Win32;
using System;
using XSightUI.Utils;

namespace XSightUI.UI
{
    public class DialogBox
    {
        MainWindow window;
        private ContentDialog contentdialog;
        private const string TAG = "DialogBox";

        public DialogBox(MainWindow window)
        {
            this.window = window;
        }

        public async void Show(string content, string title, Microsoft.UI.Xaml.XamlRoot root)
        {
            TextBlock tb = new();
            tb.Text = Util.GetResourceString(content);
            tb.TextWrapping = Microsoft.UI.Xaml.TextWrapping.Wrap;

            contentdialog = new ContentDialog();
            // WinUI needs the XamlRoot set before ShowAsync so the dialog knows which window's
            // visual tree to appear in.
            contentdialog.XamlRoot = root;
            contentdialog.Title = Util.GetResourceString(title);
            contentdialog.Content = tb;
            contentdialog.PrimaryButtonText = "OK";
            contentdialog.PrimaryButtonStyle = Microsoft.UI.Xaml.Application.Current.Resources["dialog_button"] as Microsoft.UI.Xaml.Style;

            // Execution resumes only after the dialog closes, so the debug line is written after
            // the user dismisses it.
            await contentdialog.ShowAsync();
            Log.D(TAG, $"Dialog box with text '{tb.Text}' shown");
        }

        public void Hide()
        {
            // Does nothing if Show has never been called.
            contentdialog?.Hide();
        }
    }
}
