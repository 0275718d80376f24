/*
 * Formats IO tag values for display in binary, octal, decimal or grouped hexadecimal, and builds a
 * replacement tag when a tag's data type is changed. The format methods take and return dynamic
 * values. When a conversion fails, they hand back the input, or null in HexChange, instead of
 * throwing. HexChange relies on ArrayToHex and SplitStr to render raw bytes or a sixteen-digit hex
 * number as space-separated four-digit groups. GetLegalByteArray uses GetNewByteArray to size a
 * raw byte array to a data type's width by zero padding or truncating, with type indices that line
 * up with ValueTypeDic. CreateIOTag carries an existing tag's address over to a new typed tag and
 * resets its limits.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.UICommon;

namespace ZALVIRIO.SCADA.Runner.ViewModel
{
    /// <summary>
    /// IO变量辅助类
    /// </summary>
    public class IOTagViewModelHelp
    {
        /// <summary>
        ///数值转换为二进制
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public dynamic BinaryChange(dynamic value)
        {
            // Null comes straight back as null. Because value is dynamic, Convert.ToString is
            // bound at run time to the overload for the value's actual type, so integral values
            // get a base-2 string, e.g. 5 gives "101" and then "101B".
            if (value != null)
            {
                try
                {
                    var strvalue = Convert.ToString(value, 2);

                    string str = string.Format("{0}{1}", strvalue, "B");
                    return str;
                }
                catch
                {
                    // Inputs that have no base-2 overload, such as floating-point numbers or
                    // strings, make the run-time binding throw and are returned unchanged, so the
                    // display still shows something.
                    return value;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 数值转换为八进制
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public dynamic OctalChange(dynamic value)
        {
            if (value != null)
            {
                try
                {
                    // Uses the same run-time overload binding as BinaryChange; the leading "0"
                    // marks the result as octal, e.g. 8 gives "10" and then "010".
                    var strvalue = Convert.ToString(value, 8);

                    string str = string.Format("{0}{1}", "0", strvalue);
                    return str;
                }
                catch
                {
                    return value;
                }

            }
            else
            {
                // Null is returned as it came in.
                return value;
            }
        }
        /// <summary>
        /// 数值转换为十进制
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public dynamic DecimalChange(dynamic value)
        {
            // Only value types are converted; strings and other reference types pass through
            // untouched.
            if (value != null && value.GetType().IsValueType)
            {
                try
                {
                    return Convert.ToDecimal(value);
                }
                catch
                {
                    // Conversions that cannot succeed, such as a DateTime or a double beyond the
                    // decimal range, throw here and the original value is returned.
                    return value;
                }
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// 数值转换为十六进制
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public dynamic HexChange(dynamic value, Type type, byte[] engineerByteArray)
        {
            if (value == null)
            {
                return null;
            }

            string str = "";

            try
            {
                // The declared type parameter, not the run-time type of value, picks the branch;
                // text, boolean and date values are shown as their plain string.
                if (type == typeof(string) || type == typeof(bool) || type == typeof(DateTime))
                {
                    return value.ToString();
                }
                else if (type == typeof(float) || type == typeof(double))
                {

                    // Floating-point values are rendered from the raw engineering bytes rather
                    // than from value, so the hex shows the stored bit pattern; Clone keeps the
                    // caller's array from being reversed in place.
                    byte[] reversedBytes = (byte[])engineerByteArray.Clone();
                    Array.Reverse(reversedBytes);
                    string hexString1 = ArrayToHex(reversedBytes);
                    // The bytes are reversed on a copy. This puts the highest byte first when the
                    // bytes are stored least significant first.
                    var str1 = SplitStr(hexString1, 4);

                    // Example: stored bytes 00 00 80 3F become "3F800000", split into "3F80" and
                    // "0000", shown as "0x3F80 0000". An empty byte array yields just "0x".
                    str = string.Format("{0}{1}", "0x", string.Join(" ", str1));
                }
                else
                {
                    // X16 pads integral values to sixteen hex digits, so 255 becomes
                    // "00000000000000FF" and is shown as "0x0000 0000 0000 00FF".
                    string hexString = value.ToString("X16");
                    var str1 = SplitStr(hexString, 4);

                    str = string.Format("{0}{1}", "0x", string.Join(" ", str1));
                }
            }
            catch (Exception)
            {
                // Any failure, such as a null byte array or a value type with no X16 format,
                // clears value; str is still empty, so the method returns null.
                value = null;
            }
            return String.IsNullOrEmpty(str) ? value : str;
        }
        /// <summary>
        /// 字符串转为16进制
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string StringToHex(string str)
        {
            var sb = new System.Text.StringBuilder();
            // Encoding.Default is platform dependent, so the bytes, and thus the hex, can differ
            // between runtimes for non-ASCII text.
            var bytes = System.Text.Encoding.Default.GetBytes(str);
            foreach (var t in bytes)
            {
                // Each byte is written in base 16 without padding, so a byte below 0x10 adds a
                // single digit; "AB" gives 0x41 0x42 and the result "4142".
                sb.Append(Convert.ToString(t, 16));
            }

            return sb.ToString().ToUpper();
        }
        //将字符串按长度len等分拆分成数组，t:数据类型
        public string[] SplitStr(string str, int len, Type t = null)
        {
            // The chunk count is the length divided by len, rounded up: "ABCDEFGHIJ" with len 4
            // gives 3 chunks, "ABCD", "EFGH" and "IJ".
            var array = new string[int.Parse(Math.Ceiling((double)str.Length / len).ToString())];
            for (int i = 0; i < array.Length; i++)
            {
                // Only the final chunk can be shorter; len is clamped to what remains so Substring
                // does not run past the end.
                len = len <= str.Length ? len : str.Length;
                array[i] = str.Substring(0, len);
                str = str.Substring(len, str.Length - len);

            }
            // Chunk order is reversed only for float or double; HexChange passes no type, so its
            // groups keep their order.
            if (t == typeof(float) || t == typeof(double))
            {
                Array.Reverse(array);
            }

            return array;
        }
        //字节数组转16进制
        public string ArrayToHex(byte[] array)
        {
            // BitConverter joins bytes with dashes, e.g. "01-AB"; removing them gives "01AB".
            return BitConverter.ToString(array).Replace("-", "");
        }
        /// <summary>
        /// 根据index做源字节数组高位补位，返回补位后的数组
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public byte[] GetNewByteArray(byte[] array, int length)
        {
            // Bytes are copied from index 0 and the rest is left as zero, e.g. [01, 02] with
            // length 4 gives [01, 02, 00, 00]; a longer source is truncated to length.
            byte[] array1 = new byte[length];
            for (int i = 0; i < length; i++)
            {
                if (i < array.Length)
                {
                    array1[i] = array[i];
                }
                else
                {
                    array1[i] = 0;
                }
            }

            return array1;
        }

        public byte[] GetLegalByteArray(int index, byte[] array)
        {
            // The index follows ValueTypeDic: Boolean uses 1 byte; Long, ULong and Double use 8;
            // Int16 and UInt16 use 2; Int32, UInt32 and Float use 4.
            switch (index)
            {
                case 0:
                    return GetNewByteArray(array, 1);

                case 1:
                case 2:
                case 3:

                    return GetNewByteArray(array, 8);


                case 4:
                case 5:
                case 6:
                    // String, SByte and Byte return the caller's own array instance, with no
                    // resizing or copy.
                    return array;


                case 7:
                case 8:

                    return GetNewByteArray(array, 2);

                case 9:
                case 10:
                case 11:

                    return GetNewByteArray(array, 4);

                default:
                    // DateTime (12) and any unknown index return null, so callers must handle a
                    // missing array.
                    return null;

            }

        }
        /// <summary>
        /// 数据类型转换数据类型
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string ShowDataType(string str)
        {
            // Maps CLR type names onto the display names used in ValueTypeDic; any other name is
            // returned unchanged.
            switch (str)
            {
                case "Int64":
                    return "Long";

                case "UInt64":
                    return "ULong";

                case "Single":
                    return "Float";

                default:
                    return str;
            }
        }
        /// <summary>
        /// 数据类型转换数据类型
        /// </summary>
        public Dictionary<int, string> ValueTypeDic { get; } = new Dictionary<int, string>
        {
            {0,"Boolean" },
            {1,"Long" },
            {2,"ULong" },
            {3,"Double" },
            {4,"String" },
            {5,"SByte" },
            {6,"Byte" },
            {7,"Int16" },
            {8,"UInt16" },
            {9,"Int32" },
            {10,"UInt32" },
            {11,"Float" },
            {12,"DateTime" }
        };
        /// <summary>
        /// Returns null in four cases: the requested type matches the old tag's type, the index is
        /// DateTime, the index is unknown, or an exception is thrown. Callers cannot tell these
        /// cases apart from the result alone.
        /// </summary>
        public IIOTag CreateIOTag(int index, IIOTag oldTag)
        {
            IIOTag newTag = null;
            try
            {
                // The cases compare against DataTypeEnum values, not against the ValueTypeDic keys
                // used by GetLegalByteArray.
                switch (index)
                {
                    case (int)DataTypeEnum.Boolean:
                        newTag = new BoolIOTag();
                        // A tag whose value type already matches needs no replacement, so null is
                        // returned before any address is touched.
                        if (oldTag.ValueType == newTag.ValueType)
                            return null;
                        // Address is taken from the old tag before its DataType and Length are
                        // set. Length is 1 for types up to 16 bits, 2 for 32-bit types and Float,
                        // and 4 for 64-bit types and Double.
                        newTag.Address = oldTag.Address;
                        newTag.Address.DataType = DataType.Boolean;
                        newTag.Address.Length = 1;
                        break;
                    case (int)DataTypeEnum.SByte:
                        newTag = new SByteIOTag();
                        if (oldTag.ValueType == newTag.ValueType)
                            return null;
                        newTag.Address = oldTag.Address;
                        newTag.Address.DataType = DataType.SByte;
                        newTag.Address.Length = 1;
                        ((IRealTag)newTag).MaxValue = 127;
                        ((IRealTag)newTag).MinValue = -128;
                        break;
                    case (int)DataTypeEnum.Byte:

                        newTag = new ByteIOTag();
                        if (oldTag.ValueType == newTag.ValueType)
                            return null;
                        newTag.Address = oldTag.Address;
                        newTag.Address.DataType = DataType.Byte;
                        newTag.Address.Length = 1;
                        ((IRealTag)newTag).MaxValue = 255;
                        ((IRealTag)newTag).MinValue = 0;
                        break;
                    // Int16 and UInt16 get their full type range for both raw and engineering
                    // limits, while the 32-bit, 64-bit and floating types below get ±100000, or 0
                    // to 100000 when unsigned.
                    case (int)DataTypeEnum.Int16:
                        newTag = new Int16IOTag();
                        if (oldTag.ValueType == newTag.ValueType)
                            return null;
                        newTag.Address = oldTag.Address;
                        newTag.Address.DataType = DataType.Int16;
                        newTag.Address.Length = 1;
                        ((RealIOTag<short>)newTag).MaxValue = Int16.MaxValue;
                        ((RealIOTag<short>)newTag).MinValue = Int16.MinValue;
                        ((RealIOTag<short>)newTag).MinEngineerValue = Int16.MinValue;
                        ((RealIOTag<short>)newTag).MaxEngineerValue = Int16.MaxValue;
                        break;
                    case (int)DataTypeEnum.UInt16:
                        newTag = new UInt16IOTag();
                        if (oldTag.ValueType == newTag.ValueType)
                            return null;
                        newTag.Address = oldTag.Address;
                        newTag.Address.DataType = DataType.UInt16;
                        newTag.Address.Length = 1;
                        ((RealIOTag<ushort>)newTag).MaxValue = UInt16.MaxValue;
                        ((RealIOTag<ushort>)newTag).MinValue = UInt16.MinValue;
                        ((RealIOTag<ushort>)newTag).MinEngineerValue = UInt16.MinValue;
                        ((RealIOTag<ushort>)newTag).MaxEngineerValue = UInt16.MaxValue;
                        break;
                    case (int)DataTypeEnum.Int32:
                        newTag = new Int32IOTag();
                        if (oldTag.ValueType == newTag.ValueType)
                            return null;
                        newTag.Address = oldTag.Address;
                        newTag.Address.DataType = DataType.Int32;
                        newTag.Address.Length = 2;
                        ((RealIOTag<int>)newTag).MaxValue = 100000;
                        ((RealIOTag<int>)newTag).MinValue = -100000;
                        ((RealIOTag<int>)newTag).MinEngineerValue = -100000;
                        ((RealIOTag<int>)newTag).MaxEngineerValue = 100000;
                        break;
                    case (int)DataTypeEnum.UInt32:
                        newTag = new UInt32IOTag();
                        if (oldTag.ValueType == newTag.ValueType)
                            return null;
                        newTag.Address = oldTag.Address;
                        newTag.Address.DataType = DataType.UInt32;
                        newTag.Address.Length = 2;
                        ((RealIOTag<uint>)newTag).MaxValue = 100000;
                        ((RealIOTag<uint>)newTag).MinValue = 0;
                        ((RealIOTag<uint>)newTag).MinEngineerValue = 0;
                        ((RealIOTag<uint>)newTag).MaxEngineerValue = 100000;
                        break;
                    case (int)DataTypeEnum.Long:
                        newTag = new LongIOTag();
                        if (oldTag.ValueType == newTag.ValueType)
                            return null;
                        newTag.Address = oldTag.Address;
                        newTag.Address.DataType = DataType.Long;
                        newTag.Address.Length = 4;
                        ((RealIOTag<long>)newTag).MaxValue = 100000;
                        ((RealIOTag<long>)newTag).MinValue = -100000;
                        ((RealIOTag<long>)newTag).MinEngineerValue = -100000;
                        ((RealIOTag<long>)newTag).MaxEngineerValue = 100000;
                        break;
                    case (int)DataTypeEnum.ULong:
                        newTag = new ULongIOTag();
                        if (oldTag.ValueType == newTag.ValueType)
                            return null;
                        newTag = new ULongIOTag();
                        newTag.Address = oldTag.Address;
                        newTag.Address.DataType = DataType.ULong;
                        newTag.Address.Length = 4;
                        ((RealIOTag<ulong>)newTag).MaxValue = 100000;
                        ((RealIOTag<ulong>)newTag).MinValue = 0;
                        ((RealIOTag<ulong>)newTag).MinEngineerValue = 0;
                        ((RealIOTag<ulong>)newTag).MaxEngineerValue = 100000;
                        break;
                    case (int)DataTypeEnum.Float:
                        newTag = new FloatIOTag();
                        if (oldTag.ValueType == newTag.ValueType)
                            return null;
                        newTag.Address = oldTag.Address;
                        newTag.Address.DataType = DataType.Float;
                        newTag.Address.Length = 2;
                        ((RealIOTag<float>)newTag).MaxValue = 100000;
                        ((RealIOTag<float>)newTag).MinValue = -100000;
                        ((RealIOTag<float>)newTag).MinEngineerValue = -100000;
                        ((RealIOTag<float>)newTag).MaxEngineerValue = 100000;
                        break;
                    case (int)DataTypeEnum.Double:
                        newTag = new DoubleIOTag();
                        if (oldTag.ValueType == newTag.ValueType)
                            return null;
                        newTag.Address = oldTag.Address;
                        newTag.Address.DataType = DataType.Double;
                        newTag.Address.Length = 4;
                        ((RealIOTag<double>)newTag).MaxValue = 100000;
                        ((RealIOTag<double>)newTag).MinValue = -100000;
                        ((RealIOTag<double>)newTag).MinEngineerValue = -100000;
                        ((RealIOTag<double>)newTag).MaxEngineerValue = 100000;
                        break;
                    case (int)DataTypeEnum.DateTime:

                        // DateTime creates no tag, so newTag stays null and null is returned.
                        break;
                }
            }
            catch
            {
                // Failures such as a null oldTag or a failed cast to IRealTag or RealIOTag also
                // yield null.
                return null;
            }
            return newTag;

        }
    }
}
