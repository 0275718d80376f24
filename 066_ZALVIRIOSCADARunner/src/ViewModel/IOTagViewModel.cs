/*
 * Wraps one IIOTag for viewing and editing, mirroring its name, address, value, engineer value,
 * timestamp, quality and write status into change-notifying properties. The constructor copies the
 * tag's state and subscribes to three tag events, whose handlers keep the mirrors current; Dispose
 * removes those subscriptions. ValueTypeIndex and ValueTypeText select a value type and rebuild
 * the offered display formats. ChangeTypeIndex and ChangeTypeText then select a format that
 * re-renders the cached engineer value through IOTagViewModelHelp. Writes to Value go through to
 * the tag.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ZALVIRIO.SCADA.Runner.ViewModel
{
    public class IOTagViewModel : NotifyPropertyChanged, IDisposable
    {
        private string _name;
        private object _value;
        private string _address;
        private string _tagPath;
        private IIOTag _ioTag;
        private object _engineerValue;
        private bool _isEditing;
        private ReadWriteMode _readWriteMode;
        private ushort _qualityStamp;
        private DateTime _timeStamp;
        private WriteValueStatus _writeValueStatus;
        /// <summary>
        /// Lookup from a quality stamp to its display text, filled from the DataQuality enum in the
        /// constructor and indexed on every quality update.
        /// </summary>
        private readonly Dictionary<ushort, string> _dataQualityDic;
        private string _dataQuality;
        private Dictionary<int, string> _changeTypeDic;
        private Dictionary<int, string> _valueTypeDic;

        private int _changeTypeIndex;
        private string _changeTypeText;
        /// <summary>
        /// Latest engineer value exactly as the tag reported it; format switches render from this
        /// instead of EngineerValue, which may already hold formatted text.
        /// </summary>
        private object _cacheValue;
        private int _valueTypeIndex;
        private string _valueTypeText;

        private readonly IOTagViewModelHelp _help;
        private string _description;
        private string _extendedDomain;

        public object EngineerValue
        {
            get
            {
                return _engineerValue;
            }
            set
            {
                // With EngineerByteArray present the incoming raw value is formatted here using
                // the current ChangeTypeIndex; without it the value is stored as given, so callers
                // pass an already formatted value in that case.
                _engineerValue = EngineerByteArray != null ? ChangeEngineer(ChangeTypeIndex, value) : value;
                OnPropertyChanged(nameof(EngineerValue));
            }
        }
        public int ValueTypeIndex
        {
            get => _valueTypeIndex;
            set
            {
                if (_valueTypeIndex != value)
                {
                    _valueTypeIndex = value;
                    SetChangeType();

                    // The index and text setters call each other, and the equality guards end the
                    // loop. For example, setting ValueTypeText to the text with key 5 stores it
                    // and sets the index to 5. That runs SetChangeType and assigns the same text
                    // back, which the guard ignores.
                    ValueTypeText = ValueTypeDic[_valueTypeIndex];
                    OnPropertyChanged(nameof(ValueTypeIndex));
                }
            }
        }

        public string ValueTypeText
        {
            get => _valueTypeText;
            set
            {
                if (_valueTypeText != value)
                {
                    _valueTypeText = value;
                    OnPropertyChanged(nameof(ValueTypeText));
                    // If no entry has this text, FirstOrDefault returns a default pair and the
                    // index falls to 0.
                    ValueTypeIndex = ValueTypeDic.FirstOrDefault((KeyValuePair<int, string> m) => m.Value == value).Key;
                }
            }
        }
        public Dictionary<int, string> ValueTypeDic
        {
            get => _valueTypeDic;
            set
            {
                if (_valueTypeDic != value)
                {
                    _valueTypeDic = value;
                    OnPropertyChanged(nameof(ValueTypeDic));
                }
            }
        }

        public int ChangeTypeIndex
        {
            get => _changeTypeIndex;
            set
            {
                if (_changeTypeIndex != value)
                {
                    _changeTypeIndex = value;
                    // Format switches always start from _cacheValue, the raw engineer value, so
                    // moving from hex to binary does not convert an already formatted string; once
                    // EngineerByteArray exists the EngineerValue setter formats it.
                    EngineerValue = EngineerByteArray != null ? _cacheValue : ChangeEngineer(_changeTypeIndex, _cacheValue);
                    // SetChangeType always leaves key 2 in the list, so the index it assigns is
                    // found here.
                    ChangeTypeText = ChangeTypeDic[_changeTypeIndex];
                    OnPropertyChanged(nameof(ChangeTypeIndex));
                }
            }
        }
        /// <summary>
        /// Derived from the tag's address on each read; the Value setter uses it as the conversion
        /// target.
        /// </summary>
        public Type DataType => IOAddress.ConvertToType(_ioTag.Address.DataType); 


        public Dictionary<int, string> ChangeTypeDic
        {
            get => _changeTypeDic;
            set
            {
                if (_changeTypeDic != value)
                {
                    _changeTypeDic = value;
                    OnPropertyChanged(nameof(ChangeTypeDic));
                }
            }
        }


        public string ChangeTypeText
        {
            get => _changeTypeText;
            set
            {
                if (_changeTypeText != value)
                {
                    _changeTypeText = value;
                    OnPropertyChanged(nameof(ChangeTypeText));
                    ChangeTypeIndex = ChangeTypeDic.FirstOrDefault(m => m.Value == value).Key;
                }
            }
        }

        public string DataQuality
        {
            get => _dataQuality;
            set
            {
                if (_dataQuality != value)
                {
                    _dataQuality = value;
                    OnPropertyChanged(nameof(DataQuality));
                }
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Address
        {
            get => _address;
            set
            {
                _address = value;
                OnPropertyChanged(nameof(Address));
            }
        }

        public string TagPath
        {
            get => _tagPath;
            set
            {
                _tagPath = value;
                OnPropertyChanged(nameof(TagPath));
            }
        }

        public ReadWriteMode ReadWriteMode
        {
            get => _readWriteMode;
            set
            {
                _readWriteMode = value;
                OnPropertyChanged(nameof(ReadWriteMode));
            }
        }

        public WriteValueStatus WriteValueStatus
        {
            get => _writeValueStatus;
            set
            {
                if (_writeValueStatus != value)
                {
                    _writeValueStatus = value;
                    OnPropertyChanged(nameof(WriteValueStatus));
                }
            }
        }

        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                _isEditing = value;
                OnPropertyChanged(nameof(IsEditing));
            }
        }

        public object Value
        {
            get
            {
                // DateTime is shown as a string, and float or double goes through decimal so the
                // text is plain positional rather than exponent form, e.g. 1E-05 becomes 0.00001.
                // A value decimal cannot hold (NaN, infinity, beyond about 7.9E28) is returned as it is.
                if (_value is System.DateTime)
                {
                    return _value.ToString();
                }
                else if ((_value is float || _value is double) && decimal.TryParse(Convert.ToString(_value, CultureInfo.InvariantCulture), System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                {
                    return number.ToString();
                }

                return _value;
            }
            set
            {
                try
                {
                    // The input, often text from the grid, is first coerced to the address data
                    // type, for example "12" to an integer type; if conversion throws, the raw
                    // input is kept.
                    _value = Convert.ChangeType(value, DataType);
                }
                catch
                {
                    _value = value;
                }
                if (_ioTag != null)
                {
                    // For a bool or DateTime tag the input is converted before writing. If that
                    // conversion throws, the tag keeps its value and this view shows "error". For
                    // any other type the tag receives the input unchanged, and the view then shows
                    // whatever the tag stored.
                    if (_ioTag.Value?.GetType() == typeof(bool))
                    {
                        try
                        {
                            _ioTag.Value = System.Convert.ToBoolean(value);
                        }
                        catch
                        {
                            _value = "error";
                        }
                    }
                    else if (_ioTag.Value?.GetType() == typeof(System.DateTime))
                    {
                        try
                        {
                            _ioTag.Value = System.Convert.ToDateTime(value);
                        }
                        catch
                        {
                            _value = "error";
                        }

                    }
                    else
                    {
                        _ioTag.Value = value;
                        _value = _ioTag.Value;
                    }

                }
                // Raised after every write attempt, including one that ended in "error".
                OnPropertyChanged(nameof(Value));
            }
        }

        public ushort QualityStamp
        {
            get => _qualityStamp;
            set
            {
                if (_qualityStamp != value)
                {
                    _qualityStamp = value;
                    OnPropertyChanged(nameof(QualityStamp));
                }
            }
        }



        public DateTime TimeStamp
        {
            get => _timeStamp;
            set
            {
                _timeStamp = value;
                OnPropertyChanged(nameof(TimeStamp));
            }
        }

        public Type OriginalTagType { get; set; }

        public byte[] EngineerByteArray { get; set; }

        public string ExtendedDomain 
        {
            get { return _extendedDomain; }
            set { _extendedDomain = value; OnPropertyChanged(nameof(ExtendedDomain)); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged(nameof(Description)); }
        }

        public IOTagViewModel(IIOTag ioTag)
        {
            // With a null tag construction stops here, so no events are subscribed and none of the
            // mirrored properties or dictionaries are filled.
            if (ioTag == null)
            {
                return;
            }
            _help = new IOTagViewModelHelp();
            _ioTag = ioTag;
            _ioTag.ValueChanged += IOTagOnValueChanged;
            _ioTag.PropertyChanged += IoTag_PropertyChanged;
            _ioTag.EngineerValueChanged += IoTag_EngineerValueChanged;
            Name = ioTag.Name;
            ReadWriteMode = ioTag.ReadWriteMode;
            _value = ioTag.Value;
            EngineerValue = ioTag.EngineerValue;
            // Cached separately from EngineerValue so later format switches start from the
            // unformatted value.
            _cacheValue = ioTag.EngineerValue;
            TagPath = ioTag.LinkTagFullName;
            Address = ioTag.Address.ToString();
            TimeStamp = ioTag.TimeStamp;
            _dataQualityDic = EnumHelper.ConvertEnumToDictionary<DataQuality, ushort, string>();
            QualityStamp = ioTag.QualityStamp;
            // The stamp must be a key of the enum-derived lookup, or the indexer throws
            // KeyNotFoundException.
            DataQuality = _dataQualityDic[QualityStamp];
            WriteValueStatus = ioTag.WriteValueStatus;
            ExtendedDomain = ioTag.ExtendedDomain;
            Description = ioTag.Description;
            _valueTypeDic = _help.ValueTypeDic;
            // The type name is passed with "System." stripped, so System.Int32 reaches
            // ShowDataType as Int32.
            ValueTypeText = _help.ShowDataType(ioTag.ValueType?.FullName?.Replace("System.",""));
            if (ValueTypeText == "Object")
            {
                // Reassigning the text also re-runs the index lookup, so ValueTypeIndex follows
                // the "Dynamic" entry.
                ValueTypeText = "Dynamic";
            }
            // OriginalTagType is still null if the ValueTypeText assignment above triggered
            // SetChangeType, and that call builds the four-format list. Depending on whether
            // ValueTypeIndex changed there, the first decimal rendering happens there or in the
            // call below. The list is rebuilt below for the real type either way.
            OriginalTagType = _ioTag.ValueType;
            SetChangeType();
        }

        /// <summary>
        /// Relays only three tag properties; a quality change also refreshes the DataQuality text.
        /// </summary>
        private void IoTag_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "WriteValueStatus")
            {
                WriteValueStatus = ((IIOTag)sender).WriteValueStatus;
            }
            if (e.PropertyName == "QualityStamp")
            {
                QualityStamp = ((IIOTag)sender).QualityStamp;
                DataQuality = _dataQualityDic[QualityStamp];
            }
            if (e.PropertyName == "TimeStamp")
            {
                TimeStamp = ((IIOTag)sender).TimeStamp;
            }
        }

        /// <summary>
        /// The byte array is set before EngineerValue because that setter reads it to decide
        /// whether to format. A null or reference-type value clears it, so strings are shown
        /// unformatted. The raw value is cached last for later format switches.
        /// </summary>
        private void IoTag_EngineerValueChanged(object sender, TagChangedEventArgs e)
        {
            if (e.Value?.GetType().IsValueType == true)
            {
                // The engineer value's bytes are kept so the hex format can show its raw layout;
                // the dynamic cast picks the BitConverter.GetBytes overload at run time. A DateTime,
                // which has no such overload, gives the bytes of its ToBinary() value.
                EngineerByteArray = (byte[])_help.GetLegalByteArray(ValueTypeIndex, BitConverter.GetBytes(e.Value is DateTime time ? time.ToBinary() : (dynamic)e.Value));
            }
            else
            {
                EngineerByteArray = null;
            }
            EngineerValue = e.Value;
            _cacheValue = e.Value;
        }
        
        /// <summary>
        /// AddOrRemove events are ignored. While IsEditing is true, updates are skipped so an
        /// incoming value does not replace a cell being edited. _value is assigned directly so the
        /// new value is not written back to the tag through the Value setter.
        /// </summary>
        private void IOTagOnValueChanged(object sender, TagChangedEventArgs e)
        {
            if (e.EventType != ValueChangedType.AddOrRemove)
            {
                if (!IsEditing)
                {
                    _value = e.Value;
                    OnPropertyChanged(nameof(Value));
                    QualityStamp = e.Tag.QualityStamp;
                    DataQuality = _dataQualityDic[QualityStamp];
                    OnPropertyChanged(nameof(QualityStamp));
                    this.TimeStamp = e.Tag.TimeStamp;
                }
            }
        }

        /// <summary>
        /// Narrows the offered formats by type: bool, DateTime and string get key 2 only, float and
        /// double get keys 2 and 3, and any other type, including a null OriginalTagType, gets keys
        /// 0 to 3. It ends on key 2, which every list has. If the index is already 2, the setter's
        /// guard skips re-rendering.
        /// </summary>
        private void SetChangeType()
        {
            if (OriginalTagType == typeof(bool) || OriginalTagType == typeof(DateTime) || OriginalTagType == typeof(string))
            {
                _changeTypeDic = new Dictionary<int, string> { { 2, "十进制" } };
            }
            else if (OriginalTagType == typeof(float) || OriginalTagType == typeof(double))
            {
                _changeTypeDic = new Dictionary<int, string>
                    {
                        {2, "十进制" },
                        {3, "十六进制" }
                    };
            }
            else
            {
                _changeTypeDic = new Dictionary<int, string>
                    {
                        {0, "二进制" },
                        {1, "八进制" },
                        {2, "十进制" },
                        {3, "十六进制" }
                    };
            }

            ChangeTypeIndex = 2;
        }


        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Detaches from whichever tag is current, including one installed by ResetTagItems,
            // then drops it, so a second call does nothing.
            if (_ioTag != null)
            {
                _ioTag.PropertyChanged -= IoTag_PropertyChanged;
                _ioTag.EngineerValueChanged -= IoTag_EngineerValueChanged;
                _ioTag.ValueChanged -= IOTagOnValueChanged;
                _ioTag = null;
            }

        }


        /// <summary>
        /// 修改工程值
        /// </summary>
        /// <param name="index"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        private object ChangeEngineer(int index, object obj)
        {
            // Index 0 to 3 picks the helper conversion, and the hex path also needs the original
            // type and byte array; any other index yields null.
            switch (index)
            {
                case 0:
                    return _help.BinaryChange(obj);
                case 1:
                    return _help.OctalChange(obj);
                case 2:
                    return _help.DecimalChange(obj);
                case 3:
                    return _help.HexChange(obj, this.OriginalTagType, this.EngineerByteArray);
            }

            return null;
        }

        /// <summary>
        /// 重置模型 IoTag
        /// </summary>
        /// <param name="oldIOTag"></param>
        private void ResetTagItems(IIOTag oldIOTag)
        {
            // The helper creates a tag for the type selected by ValueTypeIndex; nothing changes if
            // none is created or its value type matches the old one.
            IIOTag newIOTag = _help.CreateIOTag(ValueTypeIndex, oldIOTag);
            if (newIOTag == null || newIOTag?.ValueType == oldIOTag.ValueType)
            {
                return;
            }

            // Identity, ownership and state are copied so the replacement stands in for the old
            // tag in lookups and in the UI.
            newIOTag.Name = oldIOTag.Name;
            newIOTag.ReadWriteMode = oldIOTag.ReadWriteMode;
            newIOTag.Identity = oldIOTag.Identity;
            newIOTag.Parent = oldIOTag.Parent;
            newIOTag.LinkTagFullName = oldIOTag.LinkTagFullName;
            newIOTag.EngineerValue = oldIOTag.EngineerValue;
            newIOTag.TimeStamp = oldIOTag.TimeStamp;
            newIOTag.QualityStamp = oldIOTag.QualityStamp;
            newIOTag.WriteValueStatus = oldIOTag.WriteValueStatus;
            newIOTag.Owner = oldIOTag.Owner;
            BaseDevice de = oldIOTag.Parent as BaseDevice;
            // The old tag is replaced in its device's list by matching Name. If the parent is not
            // a BaseDevice, the lifted comparison with a null count is false and the loop does not
            // run.
            for (int i = 0; i < de?.IoTags.Count; i++)
            {
                if (de.IoTags[i].Name == oldIOTag.Name)
                {
                    de.IoTags[i] = newIOTag;
                    break;
                }
            }
            // The old tag is detached before disposal so it no longer updates this view model.
            oldIOTag.PropertyChanged -= IoTag_PropertyChanged;
            oldIOTag.ValueChanged -= IOTagOnValueChanged;
            oldIOTag.EngineerValueChanged -= IoTag_EngineerValueChanged;
            oldIOTag.Dispose();

            //重新赋值
            _ioTag = newIOTag;
            _value = newIOTag.Value;
            TagPath = newIOTag.LinkTagFullName;
            Address = newIOTag.Address.ToString();
            Name = newIOTag.Name;
            ReadWriteMode = newIOTag.ReadWriteMode;
            TimeStamp = newIOTag.TimeStamp;
            QualityStamp = newIOTag.QualityStamp;
            DataQuality = _dataQualityDic[QualityStamp];
            WriteValueStatus = newIOTag.WriteValueStatus;
            OriginalTagType = newIOTag.ValueType;
            //重新注册
            _ioTag.ValueChanged += IOTagOnValueChanged;
            _ioTag.PropertyChanged += IoTag_PropertyChanged;
            _ioTag.EngineerValueChanged += IoTag_EngineerValueChanged;

            // The tag manager sits two Parent levels above the device; its full-name and id maps
            // are repointed to the new tag under the old tag's keys.
            IOTagManager iOTagManager = (de.Parent.Parent as IOLinkServer)?.IOTagManager;
            if (iOTagManager != null)
            {
                iOTagManager.TagFullNameMap[oldIOTag.FullName] = newIOTag;
                iOTagManager.TagIdMap[oldIOTag.Identity] = newIOTag;
            }


        }
    }
}
