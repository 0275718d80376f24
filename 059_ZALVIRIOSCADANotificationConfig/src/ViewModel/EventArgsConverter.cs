/*
 * Shortens an event argument's text for display in the grid. Null or empty text gives an empty
 * string, and text longer than 50 characters is cut to 50 followed by six dots.
 */
using ZALVIRIO.SCADA.Common.Event;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class EventArgsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string str = value?.ToString();
            if (string.IsNullOrEmpty(str)) return string.Empty;
            // A 60-character text shows its first 50 characters plus "......"; a text of exactly
            // 50 characters is shown whole.
            if (str.Length > 50)
                return str.Substring(0, 50) + "......";
            else
                return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
