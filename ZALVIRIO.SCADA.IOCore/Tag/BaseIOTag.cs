/*
 * Gives IO tags their value handling: each incoming value is converted to T, stored with a time
 * stamp, turned into an engineering value and announced through PropertyChanged and two events.
 * Drivers call UpdateValue with a quality stamp. Client assignments to Value become write requests
 * to the owning device while it runs and are stored directly otherwise. RealIOTag adds range
 * properties and linear or square-root scaling on top of the base BCD and value-table conversions,
 * and the closed classes fix T for each data type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IOCore.Tag
{
    /// <summary>
    /// IO变量基类：值为 T。驱动经 UpdateValue 更新；客户端赋 Value 时交所属设备写入，设备读回后值才变
    /// </summary>
    public abstract class BaseIOTag<T> : BaseObject, IIOTag
    {
        private object _value;
        private ushort _qualityStamp;
        private DateTime _timeStamp;
        private WriteValueStatus _writeValueStatus;

        public event EventHandler<TagChangedEventArgs> ValueChanged;

        public event EventHandler<TagChangedEventArgs> EngineerValueChanged;

        /// <summary>
        /// 运行中的设备变量：赋值即请求写设备（只读变量不写）；设备未运行时直接保存该值
        /// </summary>
        [JsonIgnore]
        public object Value
        {
            get { return _value; }
            set
            {
                // Conversion happens first, so text that can't be parsed as T throws here before
                // any write is requested.
                var converted = IOAddress.ChangeType(value, typeof(T));
                if (Parent is BaseDevice device && device.IsRunning)
                {
                    // ReadWriteMode decides this, not IsReadOnly, and the assignment is dropped
                    // without error.
                    if (ReadWriteMode == ReadWriteMode.ReadOnly)
                    {
                        return;
                    }
                    // The status is raised to Writing before the request, while _value itself
                    // stays unchanged here.
                    WriteValueStatus = WriteValueStatus.Writing;
                    device.RequestWrite(this, converted);
                    return;
                }
                SetValue(converted, ValueChangedType.WriteValue);
            }
        }

        [JsonIgnore]
        public Type ValueType
        {
            get { return typeof(T); }
        }

        public object InitValue { get; set; }

        public bool IsSaveInitValue { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsSysTag { get; set; }

        public string ExtendedDomain { get; set; }

        [JsonIgnore]
        public ushort QualityStamp
        {
            get { return _qualityStamp; }
            set
            {
                // Only a real change raises PropertyChanged, unlike TimeStamp and
                // WriteValueStatus, which raise it on every set.
                if (_qualityStamp != value)
                {
                    _qualityStamp = value;
                    OnPropertyChanged();
                }
            }
        }

        [JsonIgnore]
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set
            {
                _timeStamp = value;
                OnPropertyChanged();
            }
        }

        public IOAddress Address { get; set; } = new IOAddress();

        /// <summary>
        /// 工程值：按地址上的数据转换由值求得，未配置转换时与值相同
        /// </summary>
        [JsonIgnore]
        public object EngineerValue { get; set; }

        public string LinkTagFullName { get; set; }

        [JsonIgnore]
        public object Owner { get; set; }

        public ReadWriteMode ReadWriteMode { get; set; } = ReadWriteMode.ReadWrite;

        [JsonIgnore]
        public WriteValueStatus WriteValueStatus
        {
            get { return _writeValueStatus; }
            set
            {
                _writeValueStatus = value;
                OnPropertyChanged();
            }
        }

        public void UpdateValue(object value, ushort qualityStamp)
        {
            // Quality is set before the value, so ValueChanged handlers already see the new stamp.
            QualityStamp = qualityStamp;
            SetValue(IOAddress.ChangeType(value, typeof(T)), ValueChangedType.Update);
        }

        public void UpdateQuality(ushort qualityStamp)
        {
            QualityStamp = qualityStamp;
        }

        public void Dispose()
        {
            // Only the two tag events are cleared.
            ValueChanged = null;
            EngineerValueChanged = null;
        }

        private void SetValue(object value, ValueChangedType eventType)
        {
            // The time stamp moves on every call, even when the value is equal, so it marks the
            // last update rather than the last change.
            TimeStamp = DateTime.Now;
            // The comparison uses the boxed values' Equals. Both sides are already of type T, so 5
            // and 5 compare equal, while 5 and 6 raise the events.
            if (EqualityComparer<object>.Default.Equals(_value, value))
            {
                return;
            }
            _value = value;
            // EngineerValue is refreshed before any notification, so handlers read matching
            // values. EngineerValueChanged fires with every value change, even when the
            // engineering value stays the same.
            EngineerValue = ToEngineerValue(value);
            OnPropertyChanged(nameof(Value));
            ValueChanged?.Invoke(this, new TagChangedEventArgs { Tag = this, Value = value, EventType = eventType });
            EngineerValueChanged?.Invoke(this, new TagChangedEventArgs { Tag = this, Value = EngineerValue, EventType = eventType });
        }

        /// <summary>
        /// 工程值->变量值的转换（ConvertType 0）：BCD8421 每4位为一位十进制数；值表取IO值等于该值的工程值，表中没有时为值本身。
        /// 表达式与关联变量方式不在运行时转换
        /// </summary>
        protected virtual object ToEngineerValue(object value)
        {
            // Only ConvertType 0 converts. Any other ConvertType, a null value or a null address
            // returns the value unchanged.
            if (value == null || Address == null || Address.ConvertType != 0)
            {
                return value;
            }
            switch (Address.ConverterMode)
            {
                case IoDataConverterMode.BCD8421:
                    // BCD example for a ushort tag: 2 × 2 bytes gives 4 nibbles, so 0x1234 (4660)
                    // becomes 4 + 3×10 + 2×100 + 1×1000 = 1234.
                    ulong bits = value is ulong u ? u : unchecked((ulong)Convert.ToInt64(value));
                    long number = 0;
                    for (long i = 0, scale = 1; i < 2 * Marshal.SizeOf(typeof(T)); i++, bits >>= 4, scale *= 10)
                    {
                        number += (long)(bits & 0xF) * scale;
                    }
                    return IOAddress.ChangeType(number, typeof(T));
                case IoDataConverterMode.DatatablePass:
                    foreach (var pair in Address.ValueTable ?? new Dictionary<object, object>())
                    {
                        // Keys are converted to T before comparing, so a table stored with text
                        // keys like "1" still matches an int value of 1. The first matching entry
                        // wins.
                        if (Equals(IOAddress.ChangeType(pair.Key, typeof(T)), value))
                        {
                            return IOAddress.ChangeType(pair.Value, typeof(T));
                        }
                    }
                    return value;
                default:
                    return value;
            }
        }
    }

    /// <summary>
    /// 数值IO变量：带上下限与工程上下限
    /// </summary>
    public abstract class RealIOTag<T> : BaseIOTag<T>, IRealTag where T : struct
    {
        public T MaxValue { get; set; }

        public T MinValue { get; set; }

        public T MaxEngineerValue { get; set; }

        public T MinEngineerValue { get; set; }

        public byte Digits { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// 线性：工程下限 + (值 - 下限) / (上限 - 下限) × 工程值跨度；开方时比例先开平方
        /// </summary>
        protected override object ToEngineerValue(object value)
        {
            // Only Linear and Rooting are handled here; other modes fall back to the base BCD and
            // value-table conversions.
            if (value == null || Address == null || Address.ConvertType != 0
                || (Address.ConverterMode != IoDataConverterMode.Linear && Address.ConverterMode != IoDataConverterMode.Rooting))
            {
                return base.ToEngineerValue(value);
            }
            double min = Convert.ToDouble(MinValue), minEngineer = Convert.ToDouble(MinEngineerValue);
            // Example: a range of 0–27648 scaled to 0–100 turns 13824 into a ratio of 0.5 and an
            // engineering value of 50. With Rooting the ratio becomes about 0.7071, giving 70.71,
            // which an int tag rounds to 71.
            var ratio = (Convert.ToDouble(value) - min) / (Convert.ToDouble(MaxValue) - min);
            if (Address.ConverterMode == IoDataConverterMode.Rooting)
            {
                ratio = Math.Sqrt(ratio);
            }
            return IOAddress.ChangeType(minEngineer + ratio * (Convert.ToDouble(MaxEngineerValue) - minEngineer), typeof(T));
        }

        object IRealTag.MaxValue
        {
            get { return MaxValue; }
            // Accepts any value ChangeType can turn into T, such as the text "100".
            set { MaxValue = (T)IOAddress.ChangeType(value, typeof(T)); }
        }

        object IRealTag.MinValue
        {
            get { return MinValue; }
            set { MinValue = (T)IOAddress.ChangeType(value, typeof(T)); }
        }
    }

    public class BoolIOTag : BaseIOTag<bool> { }

    public class StringIOTag : BaseIOTag<string> { }

    public class DateTimeIOTag : BaseIOTag<DateTime> { }

    public class DynamicIOTag : BaseIOTag<object> { }

    public class SByteIOTag : RealIOTag<sbyte> { }

    public class ByteIOTag : RealIOTag<byte> { }

    public class Int16IOTag : RealIOTag<short> { }

    public class UInt16IOTag : RealIOTag<ushort> { }

    public class Int32IOTag : RealIOTag<int> { }

    public class UInt32IOTag : RealIOTag<uint> { }

    public class LongIOTag : RealIOTag<long> { }

    public class ULongIOTag : RealIOTag<ulong> { }

    public class FloatIOTag : RealIOTag<float> { }

    public class DoubleIOTag : RealIOTag<double> { }
}
