using System;
using ZALVIRIO.SCADA.Common;

namespace ZALVIRIO.SCADA.Tag
{
    /// <summary>
    /// 单值变量：各类变量的值、值类型与值变化事件
    /// </summary>
    public abstract class ValueTag<T> : BaseTag, ITag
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

        protected abstract T ConvertValue(object value);
    }
}
