using System;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Tag
{
    /// <summary>
    /// 布尔变量
    /// </summary>
    public class BoolTag : BaseObject, ITag
    {
        private bool _value;

        public event EventHandler<TagChangedEventArgs> ValueChanged;

        /// <summary>
        /// A set converts the value to bool; a new value stamps the time and raises ValueChanged.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                var newValue = Convert.ToBoolean(value);
                if (newValue == _value)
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
            get { return typeof(bool); }
        }

        public object InitValue { get; set; }

        public bool IsSaveInitValue { get; set; }

        public bool IsReadOnly { get; set; }

        public bool IsSysTag { get; set; }

        public string ExtendedDomain { get; set; }

        public ushort QualityStamp { get; set; }

        public DateTime TimeStamp { get; set; }
    }
}
