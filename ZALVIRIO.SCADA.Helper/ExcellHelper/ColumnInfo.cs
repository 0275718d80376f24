using System;

namespace ZALVIRIO.SCADA.Helper.ExcellHelper
{
    /// <summary>
    /// One Excel column: the row property it holds, its header text, the check its cells must pass
    /// on import and the converter between property and cell.
    /// </summary>
    public class ColumnInfo
    {
        public ColumnInfo(string propertyName, string displayName)
        {
            PropertyName = propertyName;
            DisplayName = displayName;
        }

        public ColumnInfo(string propertyName, string displayName, Type type)
            : this(propertyName, displayName)
        {
            Type = type;
        }

        public string PropertyName { get; set; }

        public string DisplayName { get; set; }

        public Type Type { get; set; }

        public IRule Rule { get; set; }

        public IExcelConverter Converter { get; set; }

        /// <summary>
        /// Constructor arguments of each imported row; read from the first column.
        /// </summary>
        public object[] ModelConstructParameters { get; set; }
    }

    public interface IRule
    {
        bool IsValidValue(object value, out string outMsg);
    }

    /// <summary>
    /// Convert: property value to cell value; ConvertBack: cell value to property value.
    /// </summary>
    public interface IExcelConverter
    {
        object Convert(object value);

        object ConvertBack(object value);
    }

    public class NotNullRule : IRule
    {
        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;
            if (value == null || value == DBNull.Value || string.IsNullOrWhiteSpace(value.ToString()))
            {
                outMsg = "值不能为空";
                return false;
            }
            return true;
        }
    }

    public class BoolConvert : IExcelConverter
    {
        public object Convert(object value)
        {
            return value?.ToString();
        }

        /// <summary>
        /// "True"/"False" in any case, or 1/0; anything else gives null.
        /// </summary>
        public object ConvertBack(object value)
        {
            string text = value?.ToString().Trim();
            if (bool.TryParse(text, out bool result))
            {
                return result;
            }
            return text == "1" ? true : text == "0" ? false : (object)null;
        }
    }

    /// <summary>
    /// Cells hold the member name; a number or name reads back, anything else gives null.
    /// </summary>
    public class IntAndStringEnumConverter<T> : IExcelConverter where T : struct, Enum
    {
        public object Convert(object value)
        {
            if (value == null)
            {
                return null;
            }
            return value is T ? value.ToString() : Enum.ToObject(typeof(T), System.Convert.ToInt64(value)).ToString();
        }

        public object ConvertBack(object value)
        {
            string text = value?.ToString().Trim();
            if (string.IsNullOrEmpty(text) || !Enum.TryParse(text, out T result) || !Enum.IsDefined(typeof(T), result))
            {
                return null;
            }
            return result;
        }
    }

    /// <summary>
    /// 数字规则：值须能转换为数字
    /// </summary>
    public class NumberRule : IRule
    {
        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;
            if (value == null || !double.TryParse(value.ToString().Trim(), out _))
            {
                outMsg = "值必须是数字";
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Cells hold the member name; only a member name reads back, anything else gives null.
    /// </summary>
    public class EnumConverter<T> : IExcelConverter where T : struct, Enum
    {
        public object Convert(object value)
        {
            return value?.ToString();
        }

        public object ConvertBack(object value)
        {
            string text = value?.ToString().Trim();
            if (string.IsNullOrEmpty(text) || Array.IndexOf(Enum.GetNames(typeof(T)), text) < 0)
            {
                return null;
            }
            return Enum.Parse(typeof(T), text);
        }
    }

    public static class ImportOrExportHelp
    {
        public static ColumnInfo GetColumnInfo(string propertyName, string displayName, IRule NoNullRule = null, IExcelConverter InnerConvert = null)
        {
            return new ColumnInfo(propertyName, displayName) { Rule = NoNullRule, Converter = InnerConvert };
        }
    }
}
