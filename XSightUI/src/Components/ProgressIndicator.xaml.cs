/*
 * Shows a titled progress element and can fade a caller's grid to 0.3 opacity while it shows. Hide
 * collapses the element and sets that grid back to full opacity, so pass the same grid to both
 * calls.
 */
using Windows.Foundation;
using Windows.Foundation.Collections;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;

namespace XSightUI.Components
{
    public sealed partial class ProgressIndicator : Microsoft.UI.Xaml.Controls.UserControl
    {
        public ProgressIndicator()
        {
            this.InitializeComponent();
        }

        public void Show(string progressTitle, Grid grid = null)
        {
            if (grid != null)
            {
                grid.Opacity = 0.3;
            }

            // Each Show replaces the title, so repeated calls keep only the newest text.
            progress_title.Text = progressTitle;
            ProgressBar.Visibility = Visibility.Visible;
        }

        public void Hide(Grid grid = null)
        {
            if (grid != null)
            {
                grid.Opacity = 1;
            }

            ProgressBar.Visibility = Visibility.Collapsed;
        }
    }
}
