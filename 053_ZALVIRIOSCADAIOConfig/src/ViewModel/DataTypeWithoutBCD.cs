using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    /// <summary>
    /// Value 5 is skipped and every member keeps an explicit number, so renumbering would change
    /// what each stored or cast integer means.
    /// </summary>
    public enum DataTypeWithoutBCD
    {
        /// <summary>
        /// 布尔型
        /// </summary>
        Boolean = 0,

        /// <summary>
        /// 长整型
        /// </summary>
        Long = 1,

        /// <summary>
        /// 无符号长整型
        /// </summary>
        ULong = 2,

        /// <summary>
        /// 浮点型
        /// </summary>
        Double = 3,

        /// <summary>
        /// 字符串型
        /// </summary>
        String = 4,

        /// <summary>
        /// 有符号字节型
        /// </summary>
        SByte = 6,

        /// <summary>
        /// 字节型
        /// </summary>
        Byte = 7,

        /// <summary>
        /// 整型
        /// </summary>
        Int16 = 8,

        /// <summary>
        /// 无符号整型
        /// </summary>
        Uint16 = 9,

        /// <summary>
        /// 整型
        /// </summary>
        Int32 = 10,

        /// <summary>
        /// 无符号整型
        /// </summary>
        Uint32 = 11,

        /// <summary>
        /// 单精度
        /// </summary>
        Float = 12,

        /// <summary>
        /// 日期时间
        /// </summary>
        Datetime = 13
    }
}
