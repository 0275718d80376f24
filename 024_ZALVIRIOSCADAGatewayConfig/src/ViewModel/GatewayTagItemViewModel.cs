/*
 * Represents one tag as a data-grid row. When the row is built, it copies the tag's name, type,
 * value, quality, timestamp, limits and text fields into change-notifying properties. Updates
 * arrive in three ways. InitValue applies a startup read only when it is newer. SetPropertyValue
 * and SetValueChange apply subscription messages that GatewayTagViewModel routes here. The value
 * button opens a write dialog, and its result is written back through that parent view model.
 * Quality codes become text through a dictionary built from the DataQuality enum in the
 * constructor.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Message;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.Runner;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    public class GatewayTagItemViewModel : BaseCustomDataGridRow, IDisposable
    {
        protected override bool IsModelMap { get; set; }

        public UICommand ValueButtonUICommand { get; set; }

        /// <summary>
        /// Maps integer quality codes to display text; a code that is not found shows as an empty
        /// DataQuality rather than throwing.
        /// </summary>
        public Dictionary<int, string> DataQualityDic { get; set; }

        /// <summary>
        /// The tag this row was built from; ValueButtonCommand copies the displayed Value into it
        /// before opening the dialog.
        /// </summary>
        internal ITag Tag { get; set; }

        [CustomDatagridCol(ColumnType.Text, "名称", "Name")]
        public override string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        [CustomDatagridCol(ColumnType.Text, "数据类型", "DataType")]
        public string DataType
        {
            get { return _dataType; }
            set
            {
                if (_dataType != value)
                {
                    _dataType = value;
                    OnPropertyChanged("DataType");
                }
            }
        }

        /// <summary>
        /// The Value cell is a button; ButtonCommandSource names ValueButtonUICommand, which wraps
        /// ValueButtonCommand.
        /// </summary>
        [CustomDatagridCol(ColumnType.Button, "变量值", "Value", ButtonCommandSource = "ValueButtonUICommand")]
        public object Value
        {
            get
            {
                // A DateTime is handed to the grid as its ToString() text in the current culture's
                // format; any other value passes through unchanged.
                if (_value is DateTime)
                {
                    return _value.ToString();
                }
                return _value;
            }
            set
            {
                // There is no equality check, so every assignment raises PropertyChanged, even
                // when the same value is pushed again.
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public string DataQuality
        {
            get { return _dataQuality; }
            set
            {
                if (_dataQuality != value)
                {
                    _dataQuality = value;
                    OnPropertyChanged("DataQuality");
                }
            }
        }

        [CustomDatagridCol(ColumnType.Text, "最小值", "MinValue")]
        public object MinValue
        {
            get
            {
                if (_minValue is DateTime)
                {
                    return _minValue.ToString();
                }
                return _minValue;
            }
            set
            {
                _minValue = value;
                OnPropertyChanged("MinValue");
            }
        }

        [CustomDatagridCol(ColumnType.Text, "最大值", "MaxValue")]
        public object MaxValue
        {
            get { if (_maxValue is DateTime)
                {
                    return _maxValue.ToString();
                }
                return _maxValue;
            }
            set
            {
                _maxValue = value;
                OnPropertyChanged("MaxValue");
            }
        }

        [CustomDatagridCol(ColumnType.Text, "小数位", "Digits", isNumberCol = true)]
        public string Digits
        {
            get { return _digits; }
            set
            {
                if (_digits != value)
                {
                    _digits = value;
                    OnPropertyChanged("Digits");
                    // Digits, ExtendedDomain and Description are the only properties whose setters
                    // mark the row modified; the live-value columns do not.
                    IsModify = true;
                }
            }
        }

        [CustomDatagridCol(ColumnType.Text, "时间戳", "TimeStamp")]
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set
            {
                _timeStamp = value;
                OnPropertyChanged("TimeStamp");
            }
        }

        [CustomDatagridCol(ColumnType.Text, "扩展域", "ExtendedDomain")]
        public string ExtendedDomain
        {
            get { return _extendedDomain; }
            set
            {
                if (_extendedDomain != value)
                {
                    _extendedDomain = value;
                    OnPropertyChanged("ExtendedDomain");
                    IsModify = true;
                }
            }
        }

        [CustomDatagridCol(ColumnType.Text, "描述", "Description", WithType = DataGridLengthUnitType.Auto)]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                    IsModify = true;
                }
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Parent view model that owns the channel; ValueButtonCommand writes through it, and with
        /// a null parent the dialog result is dropped.
        /// </summary>
        private readonly GatewayTagViewModel _tagGroupViewModel;
        private string _name = "";
        private string _dataType;
        private object _value;
        private string _dataQuality;
        /// <summary>
        /// Min, max and digits keep "N/A" unless Init replaces them for an IRealTag; digits are
        /// replaced only for FloatTag and DoubleTag.
        /// </summary>
        private object _minValue = "N/A";
        private object _maxValue = "N/A";
        private string _digits = "N/A";
        private DateTime _timeStamp;
        private string _extendedDomain = "";
        private string _description = "";

        /// <summary>
        /// Tag and DataQualityDic must both be set before Init runs, because Init reads the tag and
        /// looks its quality code up in the dictionary.
        /// </summary>
        public GatewayTagItemViewModel(ITag tag, GatewayTagViewModel tagGroupViewModel)
        {
            _tagGroupViewModel = tagGroupViewModel;
            Tag = tag;
            DataQualityDic = EnumHelper.ConvertEnumToDictionary<DataQuality, int, string>();
            ValueButtonUICommand = new UICommand(new DelegateCommand(ValueButtonCommand));
            Init();
        }

        /// <summary>
        /// Applies a read value only if its timestamp is strictly newer than the row's. For
        /// example, a row stamped 10:00:05 by a subscription message keeps its value when a read
        /// stamped 10:00:02 arrives later; an equal timestamp is also ignored.
        /// </summary>
        internal void InitValue(ValueItem value)
        {
            if (TimeStamp < value.TimeStamp)
            {
                Value = value.Value;
                TimeStamp = value.TimeStamp;
                // QualityStamp is cast to int to match the dictionary key; an unknown code gives
                // an empty string.
                if (DataQualityDic?.ContainsKey((int)value.QualityStamp) == true)
                {
                    DataQuality = DataQualityDic[(int)value.QualityStamp];
                }
                else
                {
                    DataQuality = string.Empty;
                }
            }
        }

        private void Init()
        {
            if (Tag != null)
            {
                Name = Tag.Name;
                // The ClassType text is shown with every "Tag" removed; for example, "FloatTag"
                // becomes "Float".
                DataType = Tag.ClassType.Replace("Tag", "");
                Value = Tag.Value;
                if (DataQualityDic?.ContainsKey(Tag.QualityStamp) == true)
                {
                    DataQuality = DataQualityDic[Tag.QualityStamp];
                }
                else
                {
                    DataQuality = string.Empty;
                }
                TimeStamp = Tag.TimeStamp;
                Description = Tag.Description;
                ExtendedDomain = Tag.ExtendedDomain;
                // Limits are filled only for an IRealTag; other tags keep the "N/A" defaults.
                var realTag = Tag as IRealTag;
                if (realTag != null)
                {
                    if (Tag is FloatTag || Tag is DoubleTag)
                    {
                        Digits = realTag.Digits.ToString();
                    }
                    MaxValue = realTag.MaxValue.ToString();
                    MinValue = realTag.MinValue.ToString();
                }
            }
        }



        public object ValueButtonCommand(params object[] parameters)
        {
            try
            {
                // System tags are skipped, so their value button does nothing.
                if (Tag != null && !Tag.IsSysTag)
                {
                    // The shown value is copied into the tag first, so the dialog, built from the
                    // tag, receives the tag holding what the row displays.
                    Tag.Value = Value;
                    var writeTagValueView = new WriteTagValueView(Tag);
                    writeTagValueView.Owner = Application.Current.MainWindow;
                    // ShowDialog blocks until the dialog closes; only a true result sends the
                    // entered value, keyed by the tag's full name, through the parent's
                    // SetTagValue.
                    if (writeTagValueView.ShowDialog() == true)
                    {
                        var value = writeTagValueView.Value;
                        _tagGroupViewModel?.SetTagValue(Tag.FullName, value);
                    }
                    writeTagValueView.Close();
                }
            }
            catch (Exception)
            {
                throw;
            }
            // The command's return value is always null.
            return null;
        }

        public bool SetPropertyValue(PropertyMsg propertyMsg)
        {
            return SetPropertyValue(propertyMsg.PropertyName, propertyMsg.Value);
        }

        /// <summary>
        /// Replaces only Value; timestamp and quality stay as they were, and the result is always
        /// true.
        /// </summary>
        public bool SetValueChange(ValueMsg valueMsg)
        {
            Value = valueMsg.Value;
            return true;
        }

        /// <summary>
        /// Applies one named property from a subscription message and returns false for an unknown
        /// name or a value of the wrong type. Unlike InitValue it compares no timestamps, so pushed
        /// values always overwrite the row.
        /// </summary>
        private bool SetPropertyValue(string propertyName, object value)
        {
            var result = true;
            switch (propertyName)
            {
                case "Value":
                    Value = value;
                    break;
                case "QualityStamp":
                    // Only a boxed UInt16 is accepted; a boxed int such as 3 returns false and
                    // leaves DataQuality unchanged.
                    if (value is UInt16)
                    {
                        var v = (UInt16)value;
                        if (DataQualityDic?.ContainsKey(v) == true)
                        {
                            DataQuality = DataQualityDic[v];
                        }
                        else
                        {
                            DataQuality = string.Empty;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                    break;
                case "TimeStamp":
                    // Accepts a DateTime, or a string that DateTime.TryParse can read in the
                    // current culture; anything else returns false without changing the row.
                    if (value is DateTime dateTimeValue)
                    {
                        TimeStamp = dateTimeValue;
                    }
                    else if (value is string)
                    {
                        var v = value as string;
                        if (DateTime.TryParse(v, out var dateTime))
                        {
                            TimeStamp = dateTime;
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    else
                    {
                        result = false;
                    }
                    break;
                case "Description":
                    // These cases call ToString on the value, so a null value throws instead of
                    // returning false.
                    Description = value.ToString();
                    break;

                case "Digits":
                    Digits = value.ToString();
                    break;

                case "MinValue":
                    // Limits arrive here as text, so the DateTime branch in the getters does not
                    // apply to them.
                    MinValue = value.ToString();
                    break;

                case "MaxValue":
                    MaxValue = value.ToString();
                    break;

                default:
                    result = false;
                    break;
            }
            return result;
        }
        public override void LoadModel()
        {
        }

        public override void SaveModel()
        {
        }
    }
}
