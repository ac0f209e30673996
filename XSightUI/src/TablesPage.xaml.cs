using System;
using System.Collections.Generic;
using System.Linq;
using DataStore;
using DataStore.Utils;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Newtonsoft.Json;

namespace XSightUI
{
    /// <summary>
    /// Shows the rows of one table of the agent's database at a time, one JSON line per row.
    /// </summary>
    public sealed partial class TablesPage : Page
    {
        private const string TAG = "TablesPage";

        public TablesPage()
        {
            InitializeComponent();
            table_list.ItemsSource = DatabaseUtils.GetAllTables();
            Log.D(TAG, "TablesPage initialised");
        }

        private void btn_back_click(object sender, RoutedEventArgs e)
        {
            Frame.GoBack();
        }

        private void table_list_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var table = (string)table_list.SelectedItem;
            try
            {
                using var db = new XSightDbContext();
                // Each table is read through the DbSet property of the same name.
                var rows = (IEnumerable<object>)typeof(XSightDbContext).GetProperty(table)!.GetValue(db)!;
                table_rows.ItemsSource = rows.Select(row => JsonConvert.SerializeObject(row)).ToList();
                Log.D(TAG, "Table shown: " + table);
            }
            catch (Exception ex)
            {
                table_rows.ItemsSource = null;
                Log.E(TAG, $"Table {table} not read: {ex.Message}");
            }
        }
    }
}
