using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.UICore.Project.View
{
    /// <summary>
    /// bool类型转化为visibility类型
    /// </summary>
    public class IsVisibilityConvert:IValueConverter
    {
        #region Implementation of IValueConverter


        ///   <summary>
        ///   convert
        ///   </summary>
        ///   <param   name="value"> bool类型 </param>
        ///   <param   name="targetType">visibility类型 </param>
        ///   <param   name="parameter"> </param>
        ///   <param   name="culture"> </param>
        ///   <returns> </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is turned into text and parsed, so a bool or the text "true" or "false" in
            // any case works. Other text throws FormatException and null throws
            // NullReferenceException. false gives Hidden, which keeps the element's layout space.
            return bool.Parse(value.ToString()) ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// 未实现
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
        #endregion
    }
}
