/*
 * Translates a tag class-type name into its `DataType` value. Two parallel tables exist: one for
 * names ending in "IOTag" and one for names ending in "Tag". Input is trimmed, then matched
 * exactly and case-sensitively. Any name that isn't listed yields `Int64`.
 */
using System;
using ZALVIRIO.SCADA.IOCore.Tag;


namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    //赋值类型
    public class DataTypeHelper
    {
        /// <summary>
        ///     获取数据类型
        /// </summary>
        /// <param name="classType"></param>
        /// <returns></returns>
        public static DataType GetIOTagDataTypeFromClassType(string classType)
        {
            // This initial value is overwritten by every branch, including `default`.
            var ioTagDataType = DataType.Int64;
            // A null `classType` throws on `Trim`. Surrounding spaces are removed, so " BoolIOTag
            // " gives `Bool`, but "booliotag" falls to `default`.
            switch (classType.Trim())
            {
                case "BoolIOTag":
                    ioTagDataType = DataType.Bool;
                    break;
                case "StringIOTag":
                    ioTagDataType = DataType.String;
                    break;
                case "ULongIOTag":
                    ioTagDataType = DataType.ULong;
                    break;
                // Both this case and `default` return `Int64`, so the caller cannot tell
                // "LongIOTag" apart from an unknown name.
                case "LongIOTag":
                    ioTagDataType = DataType.Int64;
                    break;
                case "DoubleIOTag":
                    ioTagDataType = DataType.Double;
                    break;
                case "SByteIOTag":
                    ioTagDataType = DataType.SByte;
                    break;
                case "ByteIOTag":
                    ioTagDataType = DataType.Byte;
                    break;
                case "Int16IOTag":
                    ioTagDataType = DataType.Int16;
                    break;
                case "UInt16IOTag":
                    ioTagDataType = DataType.UInt16;
                    break;
                case "Int32IOTag":
                    ioTagDataType = DataType.Int32;
                    break;
                case "UInt32IOTag":
                    ioTagDataType = DataType.UInt32;
                    break;
                case "FloatIOTag":
                    ioTagDataType = DataType.Float;
                    break;
                case "DateTimeIOTag":
                    ioTagDataType = DataType.DateTime;
                    break;
                case "DynamicIOTag":
                    ioTagDataType = DataType.Dynamic;
                    break;
                default:
                    ioTagDataType = DataType.Int64;
                    break;
            }
            return ioTagDataType;
        }

        /// <summary>
        ///     获取数据类型
        /// </summary>
        /// <param name="classType"></param>
        /// <returns></returns>
        public static DataType GetTagDataTypeFromClassType(string classType)
        {
            var ioTagDataType = DataType.Int64;
            // Accepts only the "Tag" suffix, so passing "BoolIOTag" here returns `Int64`, not
            // `Bool`.
            switch (classType.Trim())
            {
                case "BoolTag":
                    ioTagDataType = DataType.Bool;
                    break;
                case "StringTag":
                    ioTagDataType = DataType.String;
                    break;
                case "ULongTag":
                    ioTagDataType = DataType.ULong;
                    break;
                case "LongTag":
                    ioTagDataType = DataType.Int64;
                    break;
                case "DoubleTag":
                    ioTagDataType = DataType.Double;
                    break;
                case "SByteTag":
                    ioTagDataType = DataType.SByte;
                    break;
                case "ByteTag":
                    ioTagDataType = DataType.Byte;
                    break;
                case "Int16Tag":
                    ioTagDataType = DataType.Int16;
                    break;
                case "UInt16Tag":
                    ioTagDataType = DataType.UInt16;
                    break;
                case "Int32Tag":
                    ioTagDataType = DataType.Int32;
                    break;
                case "UInt32Tag":
                    ioTagDataType = DataType.UInt32;
                    break;
                case "FloatTag":
                    ioTagDataType = DataType.Float;
                    break;
                case "DateTimeTag":
                    ioTagDataType = DataType.DateTime;
                    break;
                case "DynamicTag":
                    ioTagDataType = DataType.Dynamic;
                    break;
                // Like the IOTag table, an unrecognised name such as "BoolIOTag" lands here as
                // `Int64`.
                default:
                    ioTagDataType = DataType.Int64;
                    break;
            }
            return ioTagDataType;
        }
    }
}
