/*
 * Turns a battery list into a visibility value for XAML bindings. It returns Visible only for a
 * Visibility target and a List<BatteryMsg> with two or more entries, and Collapsed otherwise,
 * including for null. ConvertBack throws, so the converter supports one-way binding only.
 */
using IPC;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;
using System.Collections.Generic;

namespace XSightUI.Utils
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            // value refers to XtSocketMsg.batteryDetails

            if (targetType == typeof(Visibility))
            {
                var batteries = value as List<BatteryMsg>;

                if (batteries != null && batteries.Count > 1)
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }

}
