using System.Collections.Generic;

namespace SCADA.Drive
{
    public enum RegDataType
    {
        Word,
        Bit,
        DoubleWord,
    }

    /// <summary>
    /// 地址单位: how wide one address is.
    /// </summary>
    public enum AddressWidth
    {
        AddressLayoutInt16,
        AddressLayoutBit,
        AddressLayoutInt32,
    }

    /// <summary>
    /// How the number in a register name is written: decimal, hexadecimal, octal, or a decimal
    /// word plus a hexadecimal bit ("D100.A").
    /// </summary>
    public enum AddressType
    {
        DEC,
        HEX,
        OCT,
        MixHex,
    }

    /// <summary>
    /// 4字节数据的字节顺序
    /// </summary>
    public enum FourByteSeq
    {
        ABCD,
        CDAB,
    }

    /// <summary>
    /// 8字节数据的字节顺序
    /// </summary>
    public enum OCTByteSeq
    {
        ABCDEFGH,
        EFGHABCD,
    }

    /// <summary>
    /// 标签数据编码格式
    /// </summary>
    public enum CodeType
    {
        ASCII,
        Unicode,
    }

    /// <summary>
    /// A register area of a device (D, M, SR, ...): its name is the prefix of its register names.
    /// </summary>
    public class RegArea
    {
        public string AreaName { get; set; }

        /// <summary>
        /// 地址示例
        /// </summary>
        public string RegSample { get; set; }

        public string AreaDescription { get; set; }

        public RegDataType RegDataType { get; set; }

        public AddressWidth AddressWidth { get; set; }

        public AddressType AddressType { get; set; }

        public FourByteSeq FourByteSeq { get; set; }

        public OCTByteSeq OCTByteSeq { get; set; }

        /// <summary>
        /// 一次最多读取的地址数,0 表示由协议决定
        /// </summary>
        public int OnceReadCnt { get; set; }

        /// <summary>
        /// 有效地址范围
        /// </summary>
        public List<RegRange> RegRanges { get; set; } = new List<RegRange>();

        /// <summary>
        /// The word area a MixHex bit area maps into.
        /// </summary>
        public RegArea ParentRegArea { get; set; }
    }

    public class RegRange
    {
        public RegRange()
        {
        }

        public RegRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int Min { get; set; }

        public int Max { get; set; }
    }

    /// <summary>
    /// 寄存器注解
    /// </summary>
    public class RegAnnotation
    {
        public string RegName { get; set; }

        /// <summary>
        /// 变量名(别名)
        /// </summary>
        public string Variable { get; set; }

        public string Annotation { get; set; }

        public string Unit { get; set; }

        public bool IsReadOnly { get; set; }

        public RegViewType ViewType { get; set; }
    }
}
