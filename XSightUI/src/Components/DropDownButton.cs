using System;
using System.Collections;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;

namespace XSightUI.Components
{
    /// <summary>
    /// A button that shows the selected item and opens a menu of ItemsSource to pick another.
    /// SelectionChanged is raised whenever SelectedItem changes, also when set from code.
    /// </summary>
    public sealed class DropDownButton : UserControl
    {
        private readonly Microsoft.UI.Xaml.Controls.DropDownButton button = new Microsoft.UI.Xaml.Controls.DropDownButton();
        private readonly MenuFlyout menu = new MenuFlyout { Placement = FlyoutPlacementMode.Bottom };
        private object? itemsSource;
        private object? selectedItem;

        public event EventHandler? SelectionChanged;

        public DropDownButton()
        {
            button.Flyout = menu;
            Content = button;
        }

        public object? ItemsSource
        {
            get => itemsSource;
            set
            {
                itemsSource = value;
                // Rebuilding drops the old items, but SelectedItem is kept even when the new
                // source lacks it.
                menu.Items.Clear();
                // A value that is not enumerable is still stored but gives an empty menu.
                if (value is IEnumerable items)
                {
                    foreach (var item in items)
                    {
                        // The item itself goes in Tag, so a click selects that object, not its
                        // text.
                        var menuItem = new MenuFlyoutItem { Text = item.ToString(), Tag = item };
                        menuItem.Click += (sender, e) => SelectedItem = ((MenuFlyoutItem)sender).Tag;
                        menu.Items.Add(menuItem);
                    }
                }
            }
        }

        public object? SelectedItem
        {
            get => selectedItem;
            set
            {
                // Uses the items' own equality, so picking an equal item again raises no event.
                if (Equals(selectedItem, value))
                {
                    return;
                }
                selectedItem = value;
                // A null selection clears the button's text.
                button.Content = value?.ToString();
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
