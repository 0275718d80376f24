/*
 * Defines the enumerations that IO tags and their addresses are configured with.
 */
using System.ComponentModel;

namespace ZALVIRIO.SCADA.IOCore.Tag
{
    /// <summary>
    /// 变量数据类型；别名成员与基本成员同值，同值成员的说明相同（显示与导入导出用的类型名）
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// Aliases equal their base member, so switching on Bool also covers Boolean and BoolTag,
        /// and Enum.Parse accepts any alias name. ToString of such a value may return any of the
        /// names that share it.
        /// </summary>
        Null = -1,
        [Description("Boolean")] Bool = 0, [Description("Boolean")] Boolean = Bool, [Description("Boolean")] BoolTag = Bool,
        [Description("Long")] Int64 = 1, [Description("Long")] Long = Int64, [Description("Long")] LONGLONG = Int64, [Description("Long")] LongTag = Int64,
        [Description("ULong")] ULong = 2, [Description("ULong")] UInt64 = ULong, [Description("ULong")] ULongTag = ULong,
        [Description("Double")] Double = 3, [Description("Double")] DoubleTag = Double,
        [Description("String")] String = 4, [Description("String")] StringTag = String,
        /// <summary>
        /// BCD, BitString32 and Number carry no Description.
        /// </summary>
        BCD = 5,
        [Description("SByte")] SByte = 6, [Description("SByte")] SBYTE = SByte, [Description("SByte")] SByteTag = SByte,
        [Description("Byte")] Byte = 7, [Description("Byte")] BYTE = Byte, [Description("Byte")] ByteTag = Byte,
        [Description("Int16")] Int16 = 8, [Description("Int16")] SHORT = Int16, [Description("Int16")] Int16Tag = Int16,
        [Description("Uint16")] UInt16 = 9, [Description("Uint16")] USHORT = UInt16, [Description("Uint16")] UInt16Tag = UInt16, [Description("Uint16")] Uint16 = UInt16,
        [Description("Int32")] Int32 = 10, [Description("Int32")] INT = Int32, [Description("Int32")] LONG = Int32, [Description("Int32")] Int32Tag = Int32,
        [Description("Uint32")] UInt32 = 11, [Description("Uint32")] DWORD = UInt32, [Description("Uint32")] UInt32Tag = UInt32, [Description("Uint32")] Uint32 = UInt32,
        [Description("Float")] Float = 12, [Description("Float")] FLOAT = Float, [Description("Float")] SGIN = Float, [Description("Float")] FloatTag = Float,
        [Description("Datetime")] DateTime = 13, [Description("Datetime")] DATE = DateTime, [Description("Datetime")] DateTimeTag = DateTime, [Description("Datetime")] Datetime = DateTime,
        [Description("Dynamic")] Dynamic = 14, [Description("Dynamic")] DynamicTag = Dynamic,
        BitString32 = 15,
        [Description("ByteString")] ByteString = 16, [Description("ByteString")] BYTES = ByteString,
        /// <summary>
        /// Number lies outside the 0–16 block of concrete types.
        /// </summary>
        Number = 100
    }

    /// <summary>
    /// 值类型序号（运行时切换变量类型用）
    /// </summary>
    public enum DataTypeEnum
    {
        /// <summary>
        /// The ordinals differ from DataType: there is no BCD entry, so SByte is 5 here but 6 in
        /// DataType, and values can't be cast between the two enums directly.
        /// </summary>
        Boolean, Long, ULong, Double, String, SByte, Byte, Int16, UInt16, Int32, UInt32, Float, DateTime
    }

    /// <summary>
    /// 数据转换方式
    /// </summary>
    public enum IoDataConverterMode
    {
        /// <summary>
        /// ToEngineerValue handles Linear and Rooting in RealIOTag, and BCD8421 and DatatablePass
        /// in BaseIOTag. None and Express pass the value through.
        /// </summary>
        None, Linear, Rooting, BCD8421, Express, DatatablePass
    }

    /// <summary>
    /// 数据转换类型
    /// </summary>
    public enum IoDataConvertType
    {
        None, IOToEngineer, EngineerToIO, Both
    }

    /// <summary>
    /// 刷新方式
    /// </summary>
    public enum RefreshModel
    {
        Cycle, Change
    }

    /// <summary>
    /// 写值状态
    /// </summary>
    public enum WriteValueStatus
    {
        /// <summary>
        /// The Value setter sets Writing when it hands a write to a running device.
        /// </summary>
        None, Writing, Success, Failed
    }
}
