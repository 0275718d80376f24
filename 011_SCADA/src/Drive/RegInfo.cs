/*
 * Keeps one device register's identity (device, name, area, address) and its latest value, which
 * can be read as a nullable integer, a double, a float or text. Every value setter goes through
 * SetData. SetData records the reading and its time, then rewrites all three stored forms together
 * only when one of them differs, so listeners can tell a plain poll from a real change. WriteReg
 * picks the form from the shape of the text.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace SCADA.Drive
{
    public enum RegKind
    {
        Normal,
        System,
    }

    public enum RegViewType
    {
        Default,
        String,
        Int32,
        Float,
        Double,
    }

    /// <summary>
    /// One register of a device and its last value. Every read (a set of Value, Double, Float or
    /// StringValue) raises PropertyChanged("Reading"); a read that changes the value also raises
    /// PropertyChanged("Value"). Value holds the integer part of a Double or Float.
    /// </summary>
    public class RegInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// The three backing forms are written only together in SetData; Float has no field of its
        /// own and is read back from _Double.
        /// </summary>
        private int? _Value;
        private double _Double;
        private string _StringValue;

        public RegInfo()
        {
        }

        public RegInfo(BaseDevice protocol, string regName, RegArea regArea, int address)
        {
            Protocol = protocol;
            RegName = regName;
            RegArea = regArea;
            Address = address;
        }

        public BaseDevice Protocol { get; set; }

        public string RegName { get; set; }

        public RegArea RegArea { get; set; }

        public RegKind RegKind { get; set; }

        public RegAnnotation Comment { get; set; }

        /// <summary>
        /// 区内地址
        /// </summary>
        public int Address { get; set; }

        public int? Value
        {
            get { return _Value; }
            set { SetData(value, value ?? 0, value?.ToString()); }
        }

        public int? OldValue { get; private set; }

        /// <summary>
        /// 最近一次读取的值
        /// </summary>
        public int? Reading { get; private set; }

        public int? OldReading { get; private set; }

        public double Double
        {
            get { return _Double; }
            set { SetData((int)value, value, value.ToString(CultureInfo.InvariantCulture)); }
        }

        public float Float
        {
            get { return (float)_Double; }
            set { SetData((int)value, value, value.ToString(CultureInfo.InvariantCulture)); }
        }

        public string StringValue
        {
            get { return _StringValue; }
            // Text that is not an integer still sets StringValue but leaves Value null and Double
            // 0, because number is 0 when int.TryParse fails.
            set { SetData(int.TryParse(value, out int number) ? number : null, number, value); }
        }

        public DateTime LastUpdateTime { get; set; }

        public DateTime LastValueChangeTime { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The change test compares all three forms, not just Value. After Double = 2.5 (Value 2,
        /// text "2.5"), setting Value = 2 still counts as a change because 2.0 differs from 2.5,
        /// and it rewrites the text to "2". OldReading shifts on every call, OldValue only on a
        /// change.
        /// </summary>
        private void SetData(int? value, double number, string text)
        {
            LastUpdateTime = DateTime.Now;
            OldReading = Reading;
            Reading = value;
            OnPropertyChanged(nameof(Reading));
            if (value != _Value || number != _Double || text != _StringValue)
            {
                OldValue = _Value;
                _Value = value;
                _Double = number;
                _StringValue = text;
                // Both times come from the same local DateTime.Now reading, so the change stamp
                // equals the update stamp.
                LastValueChangeTime = LastUpdateTime;
                OnPropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// 本寄存器的字符编码,由设备的 CodeType 决定
        /// </summary>
        public Encoding GetEncoding()
        {
            // A missing Protocol also gives ASCII.
            return Protocol?.CodeType == CodeType.Unicode ? Encoding.Unicode : Encoding.ASCII;
        }

        /// <summary>
        /// 模拟写入: the text becomes the value without any device I/O.
        /// </summary>
        public void WriteReg(string value)
        {
            // The order matters: "12" becomes Value, "1.5" or "1e3" becomes Double through the
            // invariant culture, and only text that neither parser accepts becomes StringValue.
            if (int.TryParse(value, out int number))
            {
                Value = number;
            }
            else if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
            {
                Double = d;
            }
            else
            {
                StringValue = value;
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
