/*
 * Describes where a tag lives in a device and how its raw value is converted, and supplies the
 * type conversion that IO tags use. ChangeType is called for each value a tag receives, so its
 * parsing and rounding rules decide what a tag stores.
 */
using System;
using System.Globalization;
using ZALVIRIO.SCADA.Common.Helper;

namespace ZALVIRIO.SCADA.IOCore.Tag
{
    /// <summary>
    /// 变量在设备中的地址：寄存器、数据类型、长度（字符串为字节数）、位号、采集周期（毫秒）
    /// </summary>
    public class IOAddress
    {
        public DataType DataType { get; set; }

        public int Length { get; set; }

        public string Register { get; set; }

        public ReadWriteMode RwMode { get; set; }

        public int Cycle { get; set; }

        public int BitNo { get; set; }

        public string ConvertToUserTypeValue { get; set; }

        /// <summary>
        /// 配置界面设定的数据转换：方式、工程值类型序号、值表、表达式
        /// </summary>
        public IoDataConverterMode ConverterMode { get; set; }

        /// <summary>
        /// BaseIOTag and RealIOTag apply ConverterMode only while this is 0.
        /// </summary>
        public int ConvertType { get; set; }

        /// <summary>
        /// Keys and values are converted to the tag's type at lookup, so their stored types may
        /// differ from it.
        /// </summary>
        public System.Collections.Generic.Dictionary<object, object> ValueTable { get; set; } = new System.Collections.Generic.Dictionary<object, object>();

        public string IOTagToEngineerExpression { get; set; }

        public string EngineerToIOTagExpression { get; set; }

        public override string ToString()
        {
            return Register;
        }

        /// <summary>
        /// 数据类型对应的值类型；Dynamic 等为 object
        /// </summary>
        public static Type ConvertToType(DataType dataType)
        {
            // Aliases share values, so DataType.DWORD also maps to uint and LONG to int, and BCD
            // maps to int.
            switch (dataType)
            {
                case DataType.Bool: return typeof(bool);
                case DataType.Int64: return typeof(long);
                case DataType.ULong: return typeof(ulong);
                case DataType.Double: return typeof(double);
                case DataType.String: return typeof(string);
                case DataType.BCD: return typeof(int);
                case DataType.SByte: return typeof(sbyte);
                case DataType.Byte: return typeof(byte);
                case DataType.Int16: return typeof(short);
                case DataType.UInt16: return typeof(ushort);
                case DataType.Int32: return typeof(int);
                case DataType.UInt32: return typeof(uint);
                case DataType.Float: return typeof(float);
                case DataType.DateTime: return typeof(DateTime);
                default: return typeof(object);
            }
        }

        /// <summary>
        /// 把值换成指定类型（文本按不变区域解析，"1"/"0" 可作布尔值）
        /// </summary>
        public static object ChangeType(object value, Type type)
        {
            // Null values, values already of the target type, and a target of object all pass
            // through unchanged.
            if (value == null || type == typeof(object) || type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(bool) && value is string text)
            {
                text = text.Trim();
                // "1" and "0" are handled first. Any other text goes to bool.Parse, so "True"
                // works and "yes" throws.
                return text == "1" || bool.Parse(text == "0" ? "false" : text);
            }
            if (type == typeof(DateTime) && value is string time)
            {
                return DateTime.Parse(time, CultureInfo.InvariantCulture);
            }
            if (value is string number && type != typeof(bool))
            {
                // Other text is read as a double first, so "12.5" can reach an integer type.
                value = double.Parse(number, CultureInfo.InvariantCulture);
            }
            if (value is double || value is float)
            {
                var d = Convert.ToDouble(value);
                if (type != typeof(double) && type != typeof(float) && type != typeof(decimal) && type != typeof(bool))
                {
                    // Fractions are rounded to the nearest integer, with ties going to even,
                    // before the final conversion: "12.6" gives 13 and "12.5" gives 12 for an int
                    // tag.
                    value = Math.Round(d);
                }
            }
            // Results out of range, such as 300 for a byte, throw OverflowException from
            // Convert.ChangeType.
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
