/*
 * RealTag<T> overrides MinValue and MaxValue to store them as T. Each assigned object is converted
 * through the ConvertValue that the concrete subclass supplies with the matching System.Convert
 * method. DynamicTag instead returns values unchanged.
 */
using System;
using ZALVIRIO.SCADA.Common;

namespace ZALVIRIO.SCADA.Tag
{
    /// <summary>
    /// 数值变量：最大值、最小值以变量自己的类型保存（配置界面以文本给出）
    /// </summary>
    public abstract class RealTag<T> : ValueTag<T>, IRealTag where T : struct
    {
        /// <summary>
        /// These are value-typed fields, so before a bound is set it reads as zero boxed as T.
        /// </summary>
        private T _maxValue;
        private T _minValue;

        public override object MaxValue
        {
            get { return _maxValue; }
            // The setter converts before storing. A ByteTag given the text "300" throws
            // OverflowException and keeps its old bound, and an Int32Tag given 2.5 stores 2,
            // because Convert rounds halves to even.
            set { _maxValue = ConvertValue(value); }
        }

        public override object MinValue
        {
            // The getter boxes the stored T, so reading back yields the converted number rather
            // than the object that was assigned.
            get { return _minValue; }
            set { _minValue = ConvertValue(value); }
        }
    }

    public class SByteTag : RealTag<sbyte>
    {
        protected override sbyte ConvertValue(object value) { return Convert.ToSByte(value); }
    }

    public class ByteTag : RealTag<byte>
    {
        protected override byte ConvertValue(object value) { return Convert.ToByte(value); }
    }

    public class Int16Tag : RealTag<short>
    {
        protected override short ConvertValue(object value) { return Convert.ToInt16(value); }
    }

    public class UInt16Tag : RealTag<ushort>
    {
        protected override ushort ConvertValue(object value) { return Convert.ToUInt16(value); }
    }

    public class Int32Tag : RealTag<int>
    {
        protected override int ConvertValue(object value) { return Convert.ToInt32(value); }
    }

    public class UInt32Tag : RealTag<uint>
    {
        protected override uint ConvertValue(object value) { return Convert.ToUInt32(value); }
    }

    public class LongTag : RealTag<long>
    {
        protected override long ConvertValue(object value) { return Convert.ToInt64(value); }
    }

    public class ULongTag : RealTag<ulong>
    {
        protected override ulong ConvertValue(object value) { return Convert.ToUInt64(value); }
    }

    public class FloatTag : RealTag<float>
    {
        protected override float ConvertValue(object value) { return Convert.ToSingle(value); }
    }

    public class DoubleTag : RealTag<double>
    {
        protected override double ConvertValue(object value) { return Convert.ToDouble(value); }
    }

    /// <summary>
    /// 动态变量：值按原样保存
    /// </summary>
    public class DynamicTag : ValueTag<object>
    {
        protected override object ConvertValue(object value) { return value; }
    }
}
