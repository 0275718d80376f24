/*
 * Value converter that turns the source into its string form, or null for null. ConvertBack
 * returns the edited value exactly as given, without converting it to targetType.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.UICommon.View
{
    /// <summary>
    /// 密码列的值转换，明文在两个方向上原样传递（掩码由PasswordBox显示）
    /// </summary>
    public class PasswordConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
