/*
 * Sizes a row header from its text at 8 units per character with a minimum of 30: "12345" gives
 * 40, while "ab" gives 16 and is raised to 30; ConvertBack returns its input unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.UICommon.Converter
{
    public class RowHeaderWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var length = value.ToString().Length * 8;
            return length > 30 ? length : 30;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
