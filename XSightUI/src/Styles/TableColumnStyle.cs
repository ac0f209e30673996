using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace XSightUI.Styles
{
    /// <summary>
    /// One width for every header and cell of a table, so the columns line up.
    /// </summary>
    public static class TableColumnStyle
    {
        private const double COLUMN_WIDTH = 120;

        public static void SetColumnStyle(TextBlock column)
        {
            column.Width = COLUMN_WIDTH;
            column.Margin = new Thickness(4);
            column.TextWrapping = TextWrapping.Wrap;
            column.TextAlignment = TextAlignment.Center;
        }
    }
}
