using System;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.UICore.View.ViewModel
{
    public class PasswordConverter : IValueConverter
    {
        /// <summary>
        /// Holds the unmasked text between ConvertBack calls; one converter instance shared by
        /// several bindings would share this text.
        /// </summary>
        private string _cacheString = string.Empty;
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
                return value;
            }
            var content= value?.ToString();
            // Only the last typed character is appended; deleting characters never shortens the
            // cached text.
            if (content.Length > 1)
            {
                var valueStr = content.Substring(content.Length - 1, 1);
                _cacheString += valueStr;
                return _cacheString;
            }
            else
            {
                return value;
            }
        }
    }
}
