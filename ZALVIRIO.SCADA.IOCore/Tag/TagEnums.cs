namespace ZALVIRIO.SCADA.IOCore.Tag
{
    /// <summary>
    /// 变量数据类型；别名成员与基本成员同值
    /// </summary>
    public enum DataType
    {
        Null = -1,
        Bool = 0, Boolean = Bool, BoolTag = Bool,
        Int64 = 1, Long = Int64, LONGLONG = Int64, LongTag = Int64,
        ULong = 2, UInt64 = ULong, ULongTag = ULong,
        Double = 3, DoubleTag = Double,
        String = 4, StringTag = String,
        BCD = 5,
        SByte = 6, SBYTE = SByte, SByteTag = SByte,
        Byte = 7, BYTE = Byte, ByteTag = Byte,
        Int16 = 8, SHORT = Int16, Int16Tag = Int16,
        UInt16 = 9, USHORT = UInt16, UInt16Tag = UInt16,
        Int32 = 10, INT = Int32, LONG = Int32, Int32Tag = Int32,
        UInt32 = 11, DWORD = UInt32, UInt32Tag = UInt32,
        Float = 12, FLOAT = Float, SGIN = Float, FloatTag = Float,
        DateTime = 13, DATE = DateTime, DateTimeTag = DateTime,
        Dynamic = 14, DynamicTag = Dynamic,
        BitString32 = 15,
        ByteString = 16, BYTES = ByteString,
        Number = 100
    }

    /// <summary>
    /// 值类型序号（运行时切换变量类型用）
    /// </summary>
    public enum DataTypeEnum
    {
        Boolean, Long, ULong, Double, String, SByte, Byte, Int16, UInt16, Int32, UInt32, Float, DateTime
    }

    /// <summary>
    /// 数据转换方式
    /// </summary>
    public enum IoDataConverterMode
    {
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
        None, Writing, Success, Failed
    }
}
