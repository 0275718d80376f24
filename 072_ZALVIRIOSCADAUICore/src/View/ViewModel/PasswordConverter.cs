/*
 * Converts a password to asterisks for display. On the way back, it rebuilds the real text from a
 * cache held in the converter instance, so every binding that uses the same instance shares that
 * cache.
 */
using System;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.UICore.View.ViewModel
{
    public class PasswordConverter : IValueConverter
    {
        private string _cacheString = string.Empty;
        /// <summary>
        /// Returns one '*' per character: "abc" shows as "***", and null or empty shows as an empty
        /// string.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var content = value?.ToString();
            if (string.IsNullOrEmpty(content))
            {
                return string.Empty;
            }

            var encryStr = string.Empty;
            foreach (var tem in content)
            {
                encryStr += '*';
            }
            return encryStr;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                // Clearing the box resets the cache, so the next input starts a new password.
                _cacheString = string.Empty;
                return value;
            }
            var content= value?.ToString();
            // Each mask character takes the next cached character in order; any other character is
            // newly typed text. The cached text follows the length of the masked text.
            var result = string.Empty;
            var index = 0;
            foreach (var tem in content)
            {
                // Example: cache "ab" and input "***" give "ab*". The third mask has no cached
                // character, so it is kept as '*'.
                if (tem == '*' && index < _cacheString.Length)
                {
                    result += _cacheString[index];
                    index++;
                }
                else
                {
                    result += tem;
                }
            }
            _cacheString = result;
            return _cacheString;
        }
    }
}
