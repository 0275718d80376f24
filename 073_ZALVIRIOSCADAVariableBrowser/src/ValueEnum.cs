/*
 * Defines bit-flag values that pair a selection mode (AllType, Filter, Show) with one or more
 * variable type bits, so callers can OR them together and test membership with a bitwise AND. Each
 * base member is a distinct power of two from 1 to 1048576, and the rest are aliases or prebuilt
 * combinations of those bits.
 */
namespace ZALVIRIO.SCADA.VariableBrowser
{
    using System;
    [Flags]
    public enum ValueEnum
    {
        /// <summary>
        /// 全部类型
        /// </summary>
        AllType = 1,
        /// <summary>
        /// 过滤
        /// </summary>
        Filter = 2,
        /// <summary>
        /// 只显示指定类型
        /// </summary>
        Show = 4,
        /// <summary>
        /// Type bits start at 8, so they never overlap the mode bits 1, 2 and 4.
        /// </summary>
        Long = 8,
        Int32 = 16,
        Int16 = 32,
        SByte = 64,
        ULong = 128,
        Uint32 = 256,
        Uint16 = 512,
        Byte = 1024,
        String = 2048,
        Datetime = 4096,
        Double = 8192,
        Float = 16384,
        Boolean = 32768,
        Dynamic = 65536,
        /// <summary>
        /// 选择变量路径
        /// </summary>
        TagPath = 131072,
        /// <summary>
        /// 数值变量
        /// </summary>
        数值 = 262144,
        /// <summary>
        /// 只显示该类型的变量
        /// </summary>
        BoolVarType = Show | Boolean,
        /// <summary>
        /// Show combined with one type bit; for example Int16VarType is 4 | 32 = 36, so both (v
        /// &amp; Show) and (v &amp; Int16) are non-zero.
        /// </summary>
        Int16VarType = Show | Int16,
        FloatVarType = Show | Float,
        AnyType = AllType,
        Except = Filter,
        Tag = 524288,
        ByteString = 1048576,
        BitAddress = BoolVarType,
        ClassificationVar = Tag,
        Value = 数值,
        Internal_Value = Show,
        Basic_Type = Show,
        Switch_Type = Boolean,
        StringValue = String,
        DateValue = Datetime,
        /// <summary>
        /// ORs eight integer bits with Double: 8+16+32+64+128+256+512+1024+8192 = 10232.
        /// </summary>
        Digit = Long | Int32 | Int16 | SByte | ULong | Uint32 | Uint16 | Byte | Double,
    }
}
