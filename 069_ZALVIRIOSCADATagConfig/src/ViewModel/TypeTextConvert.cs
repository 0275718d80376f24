using System;
using System.Globalization;
using System.Windows.Data;
using ZALVIRIO.SCADA.Helper;
using DataType = ZALVIRIO.SCADA.IOCore.Tag.DataType;

namespace ZALVIRIO.SCADA.TagConfig.ViewModel
{
    /// <summary>
    /// 变量类名（如 LongTag）显示为数据类型文本，与表格的数据类型列一致；其他值原样显示
    /// </summary>
    public class TypeTextConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The text is trimmed before parsing. Numeric text also parses as an enum value.
            // Non-string values pass through unchanged.
            return value is string classType && Enum.TryParse(classType.Trim(), out DataType dataType)
                ? EnumHelper.ToDescription(dataType)
                : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Display text is not mapped back.
            return value;
        }
    }
}
