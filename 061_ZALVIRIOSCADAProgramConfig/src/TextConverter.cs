/*
 * WPF value converter that shortens displayed text to at most 40 characters plus a six-dot marker,
 * and passes edited values back unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.ProgramConfig
{
    public class TextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value?.ToString();
            if (string.IsNullOrEmpty(text))
                return text;
            // A 50-character string shows as its first 40 characters followed by six dots, while
            // null stays null.
            if (text.Length > 40)
                return text.Substring(0, 40) + "......";
            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
