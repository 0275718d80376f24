using System;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Tag
{
    /// <summary>
    /// 字符串变量
    /// </summary>
    public class StringTag : BaseObject, ITag
    {
        private string _value;

        public event EventHandler<TagChangedEventArgs> ValueChanged;

        /// <summary>
        /// A set converts the value to string; a new value stamps the time and raises ValueChanged.
        /// </summary>
        public object Value
        {
            get { return _value; }
            set
            {
                var newValue = Convert.ToString(value);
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
            get { return typeof(string); }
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
