namespace ZALVIRIO.SCADA.VariableBrowser
{
    using System;
    /// <summary>
    /// Each member is a distinct power of two, so modes and types combine with bitwise OR. For
    /// example, Show | Int32 gives 4 + 16 = 20.
    /// </summary>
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
    }
}
