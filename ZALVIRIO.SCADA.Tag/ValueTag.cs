using System;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Tag
{
    /// <summary>
    /// 单值变量：布尔、字符串、时间变量的共同部分
    /// </summary>
    public abstract class ValueTag<T> : BaseObject, ITag
    {
        private T _value;

        public event EventHandler<TagChangedEventArgs> ValueChanged;

        /// <summary>
        /// A set converts the value by ConvertValue; a new value stamps the time and raises ValueChanged.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                var newValue = ConvertValue(value);
                if (Equals(newValue, _value))
                {
                    return;
                }
                _value = newValue;
                TimeStamp = DateTime.Now;
                OnPropertyChanged();
                ValueChanged?.Invoke(this, new TagChangedEventArgs { Tag = this, Value = _value, EventType = ValueChangedType.Update });
            }
        }

        public Type ValueType
        {
            get { return typeof(T); }
        }

        public object InitValue { get; set; }

        public bool IsSaveInitValue { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsSysTag { get; set; }

        public string ExtendedDomain { get; set; }

        public ushort QualityStamp { get; set; }

        public DateTime TimeStamp { get; set; }

        protected abstract T ConvertValue(object value);
    }
}
