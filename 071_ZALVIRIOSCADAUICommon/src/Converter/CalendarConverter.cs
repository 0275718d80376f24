/*
 * Converts between text and dates: Convert parses a string into a DateTime, and ConvertBack
 * renders a DateTime as text, using the converter parameter as a format string when one is given.
 */
using System;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.UICommon.Converter
{
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class CalendarConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            DateTime selectDate = (DateTime)value;
            string paramStr = parameter as string;

            if (!string.IsNullOrEmpty(paramStr))
            {
                return selectDate.ToString(paramStr);
            }

            return selectDate.ToShortDateString();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // A string that does not parse, including null, yields the current time instead of an
            // error.
            if (DateTime.TryParse((string)value, out DateTime result))
            {
                return result;
            }
            else
            {
                return DateTime.Now;
            }
        }

    }
}
