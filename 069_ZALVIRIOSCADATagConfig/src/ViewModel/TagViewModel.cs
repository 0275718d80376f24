/*
 * Backs one editable row of a tag-configuration data grid, holding a tag's settings as strings and
 * checking edits to the name, value range, digits and initial value before they are stored.
 * LoadModel copies an ITag into the row's fields, the property setters run the Judge* checks and
 * mark the row modified, and SaveModel writes the fields back to the tag. Changing the data type
 * swaps Model for a new tag object from CreateTag and resets range, digits, unit and initial value
 * to suit the new type. The FirstLoad flag is raised only while LoadModel runs, and it turns off
 * both the type-change reset and the duplicate-name check. Edits to the range or digits feed back
 * into InitValue by clamping and rounding it, and the dispatch configuration is kept both as a
 * DispatcherSetting object and as its string form.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Interfaces;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.TagConfig.Common;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Dispatch.View;
using ZALVIRIO.SCADA.UICore.Dispatch.ViewModel;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using TagDataType = ZALVIRIO.SCADA.IOCore.Tag.DataType;

namespace ZALVIRIO.SCADA.TagConfig.ViewModel
{
    /// <summary>
    /// Tag实体类相关的变量列表
    /// </summary>
    public class TagViewModel : BaseCustomDataGridRow, ICloneable
    {
        #region variable

        /// <summary>
        /// 是否第一次加载
        /// </summary>
        public bool FirstLoad = false;

        /// <summary>
        /// 派发
        /// </summary>
        private DispatcherSetting _setting;

        /// <summary>
        /// 数据类型
        /// </summary>
        private int _dataType;

        /// <summary>
        /// 小数位
        /// </summary>
        private string _digits = "N/A";

        /// <summary>
        /// 数据类型对应表
        /// </summary>
        private Dictionary<int, string> _dicDataType = new Dictionary<int, string>();

        /// <summary>
        /// 数据类型
        /// </summary>
        private string _dataTypeText;

        /// <summary>
        /// 初始值
        /// </summary>
        private string _initValue = "";

        /// <summary>
        /// 是否保存初始值
        /// </summary>
        private bool _isSaveInitValue;

        /// <summary>
        /// 最小值
        /// </summary>
        private string _minValue = "N/A";

        /// <summary>
        /// 最大值
        /// </summary>
        private string _maxValue = "N/A";

        /// <summary>
        /// 单位
        /// </summary>
        private string _unit;

        /// <summary>
        /// 扩展域
        /// </summary>
        private string _extendedDomain = "";

        /// <summary>
        /// 描述
        /// </summary>
        private string _description = "";

        /// <summary>
        /// 系统变量,不可修改名称和别名
        /// </summary>
        private bool _isSysTag;

        /// <summary>
        /// 只读变量，不允许修改
        /// </summary>
        private bool _isReadOnly;

        /// <summary>
        /// 派发配置
        /// </summary>
        private string _dispatchConfig;

        /// <summary>
        /// 浮点型默认小数位
        /// </summary>
        public int DigitsDefault = 3;

        /// <summary>
        /// 不适用时显示的文本
        /// </summary>
        public string NA = "N/A";

        /// <summary>
        /// 不检查ModelMapResult
        /// </summary>
        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// Wired in the constructor to OpendDispatch, which edits the dispatch setting in a modal
        /// dialog.
        /// </summary>
        public UICommand DispatchConfigCommand { get; set; }

        /// <summary>
        /// Wired in the constructor to DeleteDispatch, which clears both the string and the object
        /// form of the dispatch setting.
        /// </summary>
        public UICommand DeleteDispatchConfigCommand { get; set; }

        #endregion variable

        /// <summary>
        /// A null tag is replaced by a fresh Int64 tag, so every row has a Model to load from;
        /// Clone relies on this to start from a blank row. LoadModel runs last so the fields mirror
        /// whichever tag was chosen.
        /// </summary>
        public TagViewModel(TagDataGridViewModel parent, ITag tag)
        {
            Parent = parent;
            if (tag == null)
            {
                // Created with defaults: any bound that reads as 0 becomes the type's default
                // limit, and the initial value becomes "0".
                tag = CreateTag(TagDataType.Int64, true);
            }

            Model = tag;
            DispatchConfigCommand = new UICommand(OpendDispatch);
            DeleteDispatchConfigCommand = new UICommand(DeleteDispatch);
            LoadModel();
        }

        #region property

        /// <summary>
        /// Consulted last in JudgeIfInputStrIsLegal, after the empty, whitespace and all-digit
        /// checks; one instance serves every call on this row.
        /// </summary>
        private IsNameAttribute isNameAttribute = new IsNameAttribute();

        /// <summary>
        /// 变量名称
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "变量", "Name")]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // An illegal or duplicate name is dropped silently: the setter returns without any
                // error, so the old name stays.
                if (base.Name != value)
                {
                    if (!JudgeIfInputStrIsLegal(value))
                    {
                        return;
                    }


                    TagDataGridViewModel parent = Parent as TagDataGridViewModel;
                    // The sibling-name check is skipped while LoadModel runs, so copying a stored
                    // name in is not blocked by the grid's list; it also needs the parent to be a
                    // TagDataGridViewModel.
                    if (FirstLoad == false && parent != null)
                    {
                        if (parent.CheckExistSameName(value))
                        {
                            return;
                        }
                    }

                    base.Name = value;
                }
            }
        }

        /// <summary>
        /// 数据类型对应表
        /// </summary>
        public Dictionary<int, string> DicDataType
        {
            get
            {
                return _dicDataType;
            }

            // A change is raised only when a different dictionary instance is assigned; LoadModel
            // assigns a new one on every load, so the combo box source refreshes each time.
            set
            {
                if (_dicDataType != value)
                {
                    _dicDataType = value;
                    OnPropertyChanged("DicDataType");
                }
            }
        }

        /// <summary>
        /// 数据类型
        /// </summary>
        [CustomDatagridCol(ColumnType.ComboBox, "数据类型", "DataType", ComboBoxItemSource = "DicDataType", ComboBoxTxtDataSource = "DataTypeText")]
        public int DataType
        {
            get
            {
                return _dataType;
            }

            set
            {
                if (_dataType != value)
                {

                    // The old type is captured before the field changes. The field is updated
                    // before ChangeDataType runs, so the InitValue and range checks inside it
                    // already use the new type.
                    DataType oldDataType = (DataType)this._dataType;
                    _dataType = value;

                    OnPropertyChanged("DataType");

                    // Outside LoadModel this replaces Model with a new tag object and resets
                    // range, digits, unit and initial value.
                    this.ChangeDataType(oldDataType, (DataType)value);

                    IsModify = true;
                }
                // Runs even when the value is unchanged, which keeps the display text in step. A
                // value missing from DicDataType, such as the removed Null entry, throws
                // KeyNotFoundException here.
                DataTypeText = DicDataType[_dataType];
            }
        }
        
        /// <summary>
        /// 数据类型结果
        /// </summary>
        public string DataTypeText
        {
            get
            {
                return _dataTypeText;
            }

            set
            {
                if (_dataTypeText != value)
                {
                    _dataTypeText = value;
                    OnPropertyChanged("DataTypeText");
                }
            }
        }

        /// <summary>
        /// 初始值
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "初始值", "InitValue")]
        public string InitValue
        {
            get
            {
                return _initValue;
            }

            set
            {
                if (_initValue != value)
                {
                    // A rejected value leaves the field untouched. The check uses the current
                    // DataType and, for ranged types, the current MinValue and MaxValue.
                    if (!JudgeIfInitValueIsLegal(value))
                    {
                        return;
                    }

                    _initValue = value;
                    // For Float and Double this may rewrite _initValue at once, rounded to Digits,
                    // e.g. "1.23456" with Digits "2" becomes "1.23"; other types keep the text as
                    // entered.
                    this.DigitsChangeHandler((DataType)this.DataType, this.Digits);
                    IsModify = true;
                    this.OnPropertyChanged("InitValue");
                }
            }
        }

        /// <summary>
        /// 是否保存初始值
        /// </summary>
        [CustomDatagridCol(ColumnType.CheckBox, "保存初始值", "IsSaveInitValue")]
        public bool IsSaveInitValue
        {
            get
            {
                return _isSaveInitValue;
            }

            set
            {
                if (_isSaveInitValue != value)
                {
                    _isSaveInitValue = value;
                    IsModify = true;
                    OnPropertyChanged("IsSaveInitValue");
                }
            }
        }

        /// <summary>
        /// 最小值
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "最小值", "MinValue", isNumberCol = true)]
        public string MinValue
        {
            get
            {
                return _minValue;
            }

            set
            {
                if (_minValue != value)
                {
                    // The minimum must parse as the current data type and must not exceed
                    // MaxValue. Types without a range (String, Bool, Dynamic) reject every value
                    // here, "N/A" included.
                    if (!JudgeIfMinValueIsLegal(value))
                    {
                        return;
                    }

                    _minValue = value;
                    // Stored before clamping so MinMaxValeChanged sees the new bound and can pull
                    // InitValue up into range.
                    MinMaxValeChanged();
                    OnPropertyChanged("MinValue");
                    this.IsModify = true;
                }
            }
        }

        /// <summary>
        /// 最大值
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "最大值", "MaxValue", isNumberCol = true)]
        public string MaxValue
        {
            get
            {
                return _maxValue;
            }

            set
            {
                if (_maxValue != value)
                {
                    // Mirror of the minimum check: the maximum is compared with the current
                    // MinValue, and a MinValue such as "N/A" that does not parse lets any parsable
                    // maximum through.
                    if (!JudgeIfMaxValueIsLegal(value))
                    {
                        return;
                    }

                    _maxValue = value;
                    // Clamping runs after the new maximum is stored, so an InitValue of "150"
                    // drops to "100" when MaxValue becomes "100".
                    MinMaxValeChanged();

                    OnPropertyChanged("MaxValue");
                    this.IsModify = true;
                }
            }
        }

        /// <summary>
        /// 派发对象
        /// </summary>
        public DispatcherSetting Setting
        {
            get
            {
                return _setting;
            }

            set
            {
                if (_setting != value)
                {
                    this._setting = value;
                    // A null setting maps to an empty config string; otherwise DispatcherUtil
                    // builds the string. This setter does not set IsModify, so callers that change
                    // the archive settings set it themselves, as OpendDispatch does.
                    _dispatchConfig = this._setting != null ? DispatcherUtil.GetDispatchConfig(this._setting) : string.Empty;
                   
                    OnPropertyChanged("Setting");
                    OnPropertyChanged("DispatchConfig");
                }
            }
        }

        /// <summary>
        /// 指定浮点型变量小数点后位数
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "小数位", "Digits", isNumberCol = true)]
        public string Digits
        {
            get
            {
                return _digits;
            }

            set
            {
                if (_digits != value)
                {
                    // Only whole numbers from 0 to 15 pass, so "N/A" can never be assigned here;
                    // ChangeDataType writes _digits directly when it needs N/A.
                    if (!JudgeIfDigitsIsLegal(value))
                    {
                        return;
                    }

                    _digits = value;
                    // Re-rounds the current InitValue with the new digit count; for non-float
                    // types this does nothing.
                    this.DigitsChangeHandler((DataType)this.DataType, value);
                    OnPropertyChanged("Digits");
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// 扩展域
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "扩展域", "ExtendedDomain")]
        public string ExtendedDomain
        {
            get
            {
                return _extendedDomain;
            }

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

        /// <summary>
        /// 单位
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "单位", "Unit")]
        public string Unit
        {
            get
            {
                return _unit;
            }

            set
            {
                if (_unit != value)
                {
                    _unit = value;
                    OnPropertyChanged("Unit");
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// 描述
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "描述", "Description", WithType = DataGridLengthUnitType.Auto)]
        public string Description
        {
            get
            {
                return _description;
            }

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

        /// <summary>
        /// 系统变量,不可修改名称和别名
        /// </summary>
        public bool IsSysTag
        {
            get
            {
                return _isSysTag;
            }

            set
            {
                if(_isSysTag != value)
                {
                    _isSysTag = value;
                    if (value)
                    {
                        // Only a true value touches RowIsHitTestVisible, turning off mouse
                        // interaction with the row; assigning false leaves the row's hit-test
                        // state as it is.
                        RowIsHitTestVisible = false;
                    }
                    this.OnPropertyChanged("IsSysTag");
                }
            }
        }
        
        /// <summary>
        /// 只读变量，不允许修改
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }

            set
            {
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    if (value)
                    {
                        // Same rule as IsSysTag: true turns off hit testing on the row, and false
                        // does not change it.
                        RowIsHitTestVisible = false;
                    }
                    this.OnPropertyChanged("IsReadOnly");
                }
            }
        }

        /// <summary>
        /// 派发配置
        /// </summary>
        public string DispatchConfig
        {
            get
            {
                return _dispatchConfig;
            }

            set
            {
                if (_dispatchConfig != value)
                {
                    _dispatchConfig = value;
                    // Parses the string back into _setting without raising a Setting change. The
                    // Setting setter in turn writes _dispatchConfig directly, so neither property
                    // calls the other's setter and no loop forms.
                    ConvertToSetting(value);
                    IsModify = true;
                    OnPropertyChanged("DispatchConfig");
                }
            }
        }

        /// <summary>
        /// 死区（变量浏览中的列）
        /// </summary>
        public string Deadband
        {
            // Read from the model on every get and null when Model is not a BaseTag; with no
            // backing field, nothing in this class raises a change for it.
            get { return (Model as BaseTag)?.Deadband.ToString(); }
        }

        #endregion property

        #region 设定各种类型的输入判断

        /// <summary>
        /// 变量类型更改
        /// </summary>
        /// <param name="oldDataType">变量的原类型</param>
        /// <param name="newDataType">变量的新类型</param>
        public void ChangeDataType(DataType oldDataType, DataType newDataType)
        {
            try
            {
                // Assigning the same type is a no-op.
                if (oldDataType == newDataType)
                {
                    return;
                }

                // During LoadModel the DataType setter calls this too; returning here keeps the
                // loaded tag as Model and keeps its stored range, digits and initial value.
                if (FirstLoad == true)
                {
                    return;
                }

                // Model becomes a blank tag of the new type, created without defaults. The row's
                // fields stay the source of the values, which reach the new tag only when
                // SaveModel runs, so name, description and the rest carry over from the row, not
                // from the old tag.
                Model = CreateTag(newDataType, false);
                // The old and new types together decide the reset: Int16 to Int32 gets Int32's
                // default bounds and an empty unit, Float to String gets N/A bounds and unit, and
                // String to Bool changes neither.
                bool hasMaxOrMin = JudgeIfIOTagHasMaxMinValue(oldDataType);
                bool needMaxOrMin = JudgeIfIOTagHasMaxMinValue(newDataType);
                if (needMaxOrMin)
                {
                    IOTagMaxMinDefaultValue defaultValue = new IOTagMaxMinDefaultValue(newDataType);
                    // Bounds go straight into the fields, not through MaxValue and MinValue,
                    // because those setters would compare each new bound with the other old one
                    // and could reject it. Writing the fields also skips MinMaxValeChanged, and
                    // InitValue is reset below anyway.
                    _maxValue = defaultValue.MaxValue.ToString();
                    OnPropertyChanged("MaxValue");
                    _minValue = defaultValue.MinValue.ToString();
                    OnPropertyChanged("MinValue");
                    Unit = "";
                }
                else if (hasMaxOrMin && !needMaxOrMin)
                {
                    // N/A is written to the fields directly because the range setters reject it
                    // for types without a range; Unit has no check and goes through its setter.
                    _maxValue = NA;
                    OnPropertyChanged("MaxValue");
                    _minValue = NA;
                    OnPropertyChanged("MinValue");
                    Unit = NA;
                }

                // Digits also bypass their setter, which accepts only 0 to 15 and would refuse
                // N/A; Float and Double start at DigitsDefault, which is 3.
                if (newDataType == TagDataType.Float || newDataType == TagDataType.Double)
                {
                    _digits = DigitsDefault.ToString();
                    OnPropertyChanged("Digits");
                }
                else
                {
                    _digits = NA;
                    OnPropertyChanged("Digits");
                }

                // The initial value goes through the InitValue setter, so it is checked against
                // the new type and new bounds. If the new text equals the current one, e.g. "0"
                // when switching between integer types, the setter does nothing.
                if (newDataType == TagDataType.Bool)
                {
                    InitValue = (true).ToString();
                }
                else if (newDataType == TagDataType.String || newDataType == TagDataType.Dynamic)
                {
                    InitValue = "";
                }
                else if (newDataType == TagDataType.DateTime)
                {
                    // The current local time in current-culture format, which DateTime.TryParse in
                    // the checks reads back with the same culture.
                    InitValue = DateTime.Now.ToString();
                }
                else
                {
                    InitValue = "0";
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown; the DataType setter then goes on to set
                // IsModify.
                Logger.Exception(ex);
            }
        }
        /// <summary>
        /// 最大值或者最小值发生改变
        /// </summary>
        private void MinMaxValeChanged()
        {
            // Types without a range (String, Bool, Dynamic) keep their initial value untouched.
            if (!JudgeIfIOTagHasMaxMinValue((DataType)DataType))
            {
                return;
            }

            // DateTime values compare as dates. Text that fails to parse becomes
            // DateTime.MinValue, so an unparsable bound or initial value compares as the earliest
            // date.
            if (DataType == (int)TagDataType.DateTime)
            {
                DateTime initDateTime;
                DateTime.TryParse(InitValue, out initDateTime);
                DateTime minDateTime;
                DateTime.TryParse(MinValue, out minDateTime);
                DateTime maxDateTime;
                DateTime.TryParse(MaxValue, out maxDateTime);
                if (initDateTime < minDateTime)
                {
                    // Clamping goes through the InitValue setter, so the bound itself must pass
                    // JudgeIfInitValueIsLegal; because of the early return, only one side is
                    // applied per call.
                    InitValue = MinValue;
                    return;
                }
                if (initDateTime > maxDateTime)
                {
                    InitValue = MaxValue;
                    return;
                }
            }
            else
            {
                // Other ranged types compare as double, and text that does not parse counts as 0.
                // Example: InitValue "5", MinValue "10" and MaxValue "100" give 5 < 10, so
                // InitValue becomes "10".
                double initValue;
                double.TryParse(InitValue, out initValue);
                double minValue;
                double.TryParse(MinValue, out minValue);
                double maxValue;
                double.TryParse(MaxValue, out maxValue);
                if (initValue< minValue )
                {
                    InitValue = MinValue;
                    return;
                }
                if (initValue > maxValue)
                {
                    InitValue = MaxValue;
                    return;
                }
            }
        }

        /// <summary>
        /// 复制Tag的备份，注意只复制SCADA属性，IOTag属性和RealTag属性不复制
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Starts from a null tag, so the clone begins as a default Int64 row, and its own
            // LoadModel has already run before the copies below.
            TagViewModel tagModelClone = new TagViewModel(this.Parent as TagDataGridViewModel, null);
            tagModelClone.DicDataType = this.DicDataType;
            // DataType is copied first. On a type change it runs ChangeDataType on the clone,
            // since FirstLoad is false after construction; that resets bounds, digits and initial
            // value, and the assignments that follow overwrite those defaults.
            tagModelClone.DataType = this.DataType;
            tagModelClone.DataTypeText = this.DataTypeText;
            // InitValue is checked against the bounds that ChangeDataType just set, and then
            // MinValue and MaxValue are each checked against the clone's other bound; a rejected
            // copy leaves the clone's value in place. Name and IsSysTag are not copied.
            tagModelClone.InitValue = this.InitValue;
            tagModelClone.IsSaveInitValue = this.IsSaveInitValue;
            tagModelClone.MinValue = this.MinValue;
            tagModelClone.MaxValue = this.MaxValue;
            // Digits is set after InitValue, so for Float and Double it re-rounds the copied
            // initial value.
            tagModelClone.Digits = this.Digits;
            tagModelClone.ExtendedDomain = this.ExtendedDomain;
            tagModelClone.Unit = this.Unit;
            tagModelClone.Description = this.Description;
            tagModelClone.IsReadOnly = this.IsReadOnly;
            tagModelClone.IsClone = true;

            // The setting object is duplicated rather than shared, so edits made in one row's
            // dispatch dialog do not reach the other row.
            if (Setting != null)
            {
                tagModelClone.Setting = CloneSetting(this.Setting);
            }
            // If this string equals the one the Setting setter just derived, nothing happens. When
            // Setting is null, the string still carries over and DispatchConfig parses it into the
            // clone's setting.
            tagModelClone.DispatchConfig = this.DispatchConfig;
            return tagModelClone;
        }

        /// <summary>
        /// 克隆设置
        /// </summary>
        /// <param name="setting"></param>
        /// <returns></returns>
        private DispatcherSetting CloneSetting(DispatcherSetting setting)
        {
            if (setting == null)
            {
                return null;
            }

            // Only these six members are copied into the new object: AbsTime, DeadZone,
            // DispatcherPattern, Interval, IsStateRecord and IsUseAbsTime.
            DispatcherSetting settingclone = new DispatcherSetting()
            {
                AbsTime = setting.AbsTime,
                DeadZone = setting.DeadZone,
                DispatcherPattern = setting.DispatcherPattern,
                Interval = setting.Interval,
                IsStateRecord = setting.IsStateRecord,
                IsUseAbsTime = setting.IsUseAbsTime
            };
            return settingclone;
        }

        /// <summary>
        /// 通过Model加载界面数据
        /// </summary>       
        public override void LoadModel()
        {
            // The type dictionary is rebuilt from the DataType enum on every load. Removing Null
            // keeps it out of the combo box, and a DataType of Null would throw in the DataType
            // setter's lookup.
            DicDataType = EnumHelper.ConvertEnumToDictionary<DataType, int, string>();
            DicDataType.Remove((int)TagDataType.Null);
            ITag tag = Model as ITag;
            // Returns before FirstLoad is raised, so a missing model leaves the row's fields as
            // they were.
            if (tag == null)
            {
                Logger.Info("TagViewModel 里 Model为null");
                return;
            }

            // While FirstLoad is true the Name setter skips the duplicate check and ChangeDataType
            // does nothing, so the values below are copied without a type reset.
            FirstLoad = true;
            try
            {
                this.Name = tag.Name;
                // The class name decides the type, e.g. "FloatTag" gives Float; an unknown name
                // falls back to Int64.
                DataType = (int)(GetDataTypeFromClassType(tag.ClassType));
                DataTypeText = DicDataType[DataType];
                // Range, unit and digits are read only from tags that implement IRealTag; for
                // other tags these fields keep their current values.
                if (tag is IRealTag)
                {
                    IRealTag realTag = (IRealTag)tag;

                    Unit = realTag.Unit;
                    if (tag is FloatTag || tag is DoubleTag)
                    {
                        // Digits are read only for FloatTag and DoubleTag, and they must still
                        // pass the 0 to 15 check in the Digits setter.
                        Digits = realTag.Digits.ToString();
                    }
                    // MaxValue is set before MinValue, and each is checked against the other's
                    // current value. On a fresh row the other is "N/A", which fails to parse and
                    // so lets the value through. Each assignment also clamps the current InitValue
                    // before the stored initial value arrives below.
                    MaxValue = realTag.MaxValue.ToString();
                    MinValue = realTag.MinValue.ToString();
                }

                // Set after the range so it is checked against the loaded bounds; for Float and
                // Double it is also rounded to the loaded Digits.
                InitValue = tag.InitValue.ToString();

                IsSaveInitValue = tag.IsSaveInitValue;

                ExtendedDomain = tag.ExtendedDomain;
                Description = tag.Description;
                IsSysTag = tag.IsSysTag;
                IsReadOnly = tag.IsReadOnly;
                //系统变量 不可编辑类型和名称
                if (tag.IsSysTag == true)
                {
                    // A system tag whose ExtendedDomain is "DISABLE" in any letter case is hidden
                    // from the grid; ToUpper uses the current culture.
                    if (tag.ExtendedDomain?.ToUpper() == "DISABLE")//DISABLE变量隐藏显示
                    {
                        this.RowVisibility = Visibility.Collapsed;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so FirstLoad is still lowered and IsModify
                // still cleared below, even after a partial load.
                Logger.Exception(ex);
            }

            FirstLoad = false;
            // Cleared last because the setters above each set IsModify to true while copying.
            this.IsModify = false;
        }

        /// <summary>
        ///  保存界面数据到Model
        /// </summary>
        public override void SaveModel()
        {
            if (Model == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            // The row's DataType is not written, because the tag object fixes the type and
            // ChangeDataType has already replaced it.
            ITag tag = Model as ITag;
            try
            {
                tag.Name = this.Name;
                IRealTag realTag = tag as IRealTag;
                if (realTag != null)
                {
                    realTag.Unit = this.Unit;
                    // Digits are written only for Float and Double. Text that is not an integer
                    // saves as 0, and the value is cast to byte, e.g. "3" saves as 3.
                    if (DataType == (int)TagDataType.Float || DataType == (int)TagDataType.Double)
                    {
                        int realTagDigits = 0;
                        int.TryParse(this.Digits, out realTagDigits);
                        realTag.Digits = (byte)realTagDigits;
                    }
                    // Bounds and the initial value are handed to the tag as the row's strings.
                    realTag.MaxValue = this.MaxValue;
                    realTag.MinValue = this.MinValue;
                }

                tag.InitValue = this.InitValue;
                tag.IsSaveInitValue = IsSaveInitValue;
                tag.ExtendedDomain = this.ExtendedDomain;
                tag.Description = this.Description;
                tag.IsSysTag = IsSysTag;
                tag.IsReadOnly = IsReadOnly;
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; IsModify is cleared below whether or not every value
                // was written.
                Logger.Exception(ex);
            }

            IsModify = false;
        }

        /// <summary>
        /// 删除派发配置
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object DeleteDispatch(object[] paremeters)
        {
            // The string is cleared first and Setting is nulled last, so _setting ends up null
            // whatever ConvertToSetting makes of an empty string; the Setting setter also resets
            // _dispatchConfig to empty.
            this.DispatchConfig = string.Empty;
            this.Setting = null;
            return null;
        }

        /// <summary>
        /// 打开设置派发窗体
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object OpendDispatch(object[] paremeters)
        {
            DispatcherSetting dispatcherSettingCloned = null;
            // With no setting yet, the dialog edits a new object; otherwise it receives the
            // existing Setting object itself, not a copy.
            if (this.Setting == null)
            {
                // 创建新的对象，修改过程中保持Setting的稳定
                dispatcherSettingCloned = new DispatcherSetting();
            }
            else
            {
                dispatcherSettingCloned = this.Setting;
            }

            DispatchViewModel dispatchViewModel = new DispatchViewModel(dispatcherSettingCloned);
            dispatchViewModel.StateVisibity = true;
            // The flag is false only for these three exact display texts and true for every other
            // data type text.
            bool isStateTurnVisity = this.DataTypeText != "Boolean" && this.DataTypeText != "String" && this.DataTypeText != "Datetime";
            Window window = new DispatchView(dispatchViewModel, isStateTurnVisity);
            window.Title = "历史归档";
            var result = window.ShowDialog();
            // ShowDialog returns a nullable bool. Only an explicit true applies the result, and
            // false or null leaves DispatchConfig and Setting as they are.
            if (result == true)
            {
                // DispatchConfig is assigned first, which parses the string into _setting; Setting
                // is then given the dialog's object, so _setting ends on that object.
                this.DispatchConfig = ZALVIRIO.SCADA.Common.Helper.DispatcherUtil.GetDispatchConfig(dispatcherSettingCloned);
                this.Setting = dispatcherSettingCloned;
                IsModify = true;
            }
            return null;
        }

        /// <summary>
        ///  转换
        /// </summary>
        /// <param name="str"></param>
        private void ConvertToSetting(string str)
        {
            // Writes the field directly, so no Setting change is raised and the Setting setter's
            // recomputation of _dispatchConfig is skipped.
            this._setting = ZALVIRIO.SCADA.Common.Helper.DispatcherUtil.GetDispatchSetting(str);
        }

        #endregion 设定各种类型的输入判断

        /// <summary>
        /// 根据数据类型 创建相应的Tag实体类
        /// </summary>
        /// <param name="dataType">数据类型</param>
        /// <returns>Tag实体类</returns>
        public ITag CreateTag(DataType dataType, bool createWithDefaultValue)
        {
            ITag newTag = null;
            try
            {
                // Each data type maps to one concrete tag class, e.g. Int64 to LongTag and UInt64
                // to ULongTag; an enum value with no case, such as Null, leaves newTag null.
                switch (dataType)
                {
                    case TagDataType.Bool:
                        newTag = new BoolTag();
                        break;

                    case TagDataType.SByte:
                        newTag = new SByteTag();
                        break;

                    case TagDataType.Byte:
                        newTag = new ByteTag();
                        break;

                    case TagDataType.Int16:
                        newTag = new Int16Tag();
                        break;

                    case TagDataType.UInt16:
                        newTag = new UInt16Tag();
                        break;

                    case TagDataType.Int32:
                        newTag = new Int32Tag();
                        break;

                    case TagDataType.UInt32:
                        newTag = new UInt32Tag();
                        break;

                    case TagDataType.Int64:
                        newTag = new LongTag();
                        break;

                    case TagDataType.UInt64:
                        newTag = new ULongTag();
                        break;

                    case TagDataType.String:
                        newTag = new StringTag();
                        break;

                    case TagDataType.Float:
                        newTag = new FloatTag();
                        break;
                    case TagDataType.Double:
                        newTag = new DoubleTag();
                        break;
                    case TagDataType.DateTime:
                        newTag = new DateTimeTag();
                        break;
                    case TagDataType.Dynamic:
                        newTag = new DynamicTag();
                        break;
                }

                // Without defaults, as ChangeDataType asks, the new tag keeps its own initial
                // values.
                if (createWithDefaultValue)
                {
                    if (newTag is IRealTag)
                    {
                        IRealTag realTag = (IRealTag)newTag;

                        IOTagMaxMinDefaultValue defaultValue = new IOTagMaxMinDefaultValue(dataType);
                        // A bound whose text is "0" is treated as unset and replaced by the type's
                        // default from IOTagMaxMinDefaultValue; any other value is kept.
                        realTag.MaxValue = realTag.MaxValue.ToString() == "0" ? defaultValue.MaxValue : realTag.MaxValue;
                        realTag.MinValue = realTag.MinValue.ToString() == "0" ? defaultValue.MinValue : realTag.MinValue;
                    }
                    // Dynamic has no branch of its own here and gets "0".
                    if (dataType == TagDataType.Bool)
                    {
                        newTag.InitValue = (true).ToString();
                    }
                    else if (dataType == TagDataType.String)
                    {
                        newTag.InitValue = "";
                    }
                    else if (dataType == TagDataType.DateTime)
                    {
                        newTag.InitValue = DateTime.Now.ToString();
                    }
                    else
                    {
                        newTag.InitValue = "0";
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and whatever newTag holds at that point, possibly null,
                // is returned.
                Logger.Exception(ex);
            }

            return newTag;
        }

        /// <summary>
        /// 根据类型名称获得数据类型
        /// </summary>
        /// <param name="classType">数据类型</param>
        /// <returns>值</returns>
        private DataType GetDataTypeFromClassType(string classType)
        {
            DataType dataType = TagDataType.Int64;
            // Names are matched exactly after trimming, so letter case matters; any unmatched name
            // yields Int64, the same as "LongTag".
            switch (classType.Trim())
            {
                case "BoolTag":
                    dataType = TagDataType.Bool;
                    break;

                case "StringTag":
                    dataType = TagDataType.String;
                    break;

                case "ULongTag":
                    dataType = TagDataType.UInt64;
                    break;

                case "LongTag":
                    dataType = TagDataType.Int64;
                    break;

                case "DoubleTag":
                    dataType = TagDataType.Double;
                    break;

                case "SByteTag":
                    dataType = TagDataType.SByte;
                    break;

                case "ByteTag":
                    dataType = TagDataType.Byte;
                    break;

                case "Int16Tag":
                    dataType = TagDataType.Int16;
                    break;

                case "UInt16Tag":
                    dataType = TagDataType.UInt16;
                    break;

                case "Int32Tag":
                    dataType = TagDataType.Int32;
                    break;

                case "UInt32Tag":
                    dataType = TagDataType.UInt32;
                    break;

                case "FloatTag":
                    dataType = TagDataType.Float;
                    break;

                case "DateTimeTag":
                    dataType = TagDataType.DateTime;
                    break;

                case "DynamicTag":
                    dataType = TagDataType.Dynamic;
                    break;

                default:
                    dataType = TagDataType.Int64;
                    break;
            }

            return dataType;
        }


        /// <summary>
        /// 判断输入字符是否符合要求
        /// </summary>
        /// <param name="inputStr">输入字符</param>
        /// <returns>是否符合</returns>
        public bool JudgeIfInputStrIsLegal(string inputStr)
        {
            bool ifLegal = true;
            // Null and empty fail first.
            if (string.IsNullOrEmpty(inputStr))
            {
                ifLegal = false;
                return ifLegal;
            }

            // Any whitespace anywhere fails, so "tag 1" is rejected.
            if (Regex.IsMatch(inputStr, @"\s"))
            {
                ifLegal = false;
                return ifLegal;
            }

            // A name made only of digits fails: "123" is rejected, but "a123" goes on to the
            // attribute check.
            if (Regex.IsMatch(inputStr, @"^\d{1,}$"))
            {
                ifLegal = false;
                return ifLegal;
            }

            // The remaining rules come from IsNameAttribute.
            if (!isNameAttribute.IsValid(inputStr))
            {
                ifLegal = false;
                return ifLegal;
            }

            return ifLegal;
        }

        /// <summary>
        /// 检查名称的合法性
        /// </summary>
        /// <param name="name">变量名称</param>
        /// <returns>是否合法</returns>
        protected override bool CheckNameValid(string name)
        {
            //判断有效性
            if (!base.CheckNameValid(name))
            {
                return false;
            }

            //检查是否有重复
            TagDataGridViewModel tagViewModels = this.Parent as TagDataGridViewModel;
            // Same duplicate rule as the Name setter, but applied without the FirstLoad exemption.
            if (tagViewModels != null)
            {
                if (tagViewModels.CheckExistSameName(name))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 判断输入字符小数位是否正确
        /// </summary>
        /// <param name="inputValue">输入值</param>
        /// <returns>是否正常</returns>
        public bool JudgeIfDigitsIsLegal(object inputValue)
        {
            bool res = false;
            try
            {
                if (inputValue == null)
                {
                    return res;
                }

                int digits = 0;

                // The value is read through ToString, so strings and numbers are both accepted; 15
                // is also the largest digit count Math.Round takes in DigitsChangeHandler.
                // Example: "3" passes, while "16", "-1", "2.5" and "N/A" fail.
                if (int.TryParse(inputValue.ToString(), out digits))
                {
                    if (digits >= 0 && digits <= 15)
                    //判断是否为0到15
                    {
                        res = true;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return res;
        }

        /// <summary>
        /// 判断最小值是否正常
        /// </summary>
        /// <param name="inputValue">输入值</param>
        /// <returns>是否正常</returns>
        public bool JudgeIfMinValueIsLegal(object inputValue)
        {
            bool res = false;
            try
            {
                if (inputValue == null)
                {
                    return res;
                }

                // Only ranged types get this far, so for String, Bool and Dynamic the minimum is
                // always rejected. The text must then parse as the current type, so for Byte both
                // "-1" and "256" fail.
                if (this.JudgeIfIOTagHasMaxMinValue((DataType)this.DataType))
                {
                    //如果有最大值和最小值
                    if (this.JudgeIfNumberIsLegal((DataType)this.DataType, inputValue.ToString()))
                    {
                        if ((int)DataType == (int)TagDataType.UInt64)//ulong类型，检验小于0时，需要特殊处理
                        {
                            ulong res_ulong = 0;
                            if (!ulong.TryParse(inputValue.ToString(), out res_ulong))
                            {
                                return res;
                            }

                            if (res_ulong < 0)
                            {
                                return res;
                            }
                        }
                        //如果输入的数字在类型范围之内
                        //如果最大值和最小值切换成功
                        if (this.JudgeIfMaxValueIsLargerThanMinValue((DataType)this.DataType, inputValue, this.MaxValue))
                        {
                            // Reached when the current MaxValue does not parse or is at least the
                            // input: input "10" with MaxValue "5" fails, and equal values pass.
                            res = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return res;
        }

        /// <summary>
        /// Mirror of JudgeIfMinValueIsLegal: the same null, ranged-type and parse checks, but the
        /// input is the maximum and is compared with the current MinValue.
        /// </summary>
        public bool JudgeIfMaxValueIsLegal(object inputValue)
        {
            bool res = false;
            try
            {
                if (inputValue == null)
                {
                    return res;
                }

                if (this.JudgeIfIOTagHasMaxMinValue((DataType)this.DataType))
                {
                    //如果有最大值和最小值
                    if (this.JudgeIfNumberIsLegal((DataType)this.DataType, inputValue.ToString()))
                    {
                        if ((int)DataType == (int)TagDataType.UInt64)//ulong类型，检验小于0时，需要特殊处理
                        {
                            ulong res_ulong = 0;
                            if (!ulong.TryParse(inputValue.ToString(), out res_ulong))
                            {
                                return res;
                            }

                            if (res_ulong < 0)
                            {
                                return res;
                            }
                        }
                        //如果输入的数字在类型范围之内
                        //如果最大值和最小值切换成功

                        if (this.JudgeIfMaxValueIsLargerThanMinValue((DataType)this.DataType, this.MinValue, inputValue))
                        {
                            res = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return res;
        }

        /// <summary>
        /// 判断最大值是否大于最小值
        /// </summary>
        /// <param name="dataType"> 数据类型</param>
        /// <param name="minValue">最小值</param>
        /// <param name="maxValue">最大值</param>
        /// <returns>是否大于最小值</returns>
        public bool JudgeIfMaxValueIsLargerThanMinValue(DataType dataType, object minValue, object maxValue)
        {
            bool isLarger = true;

            // Only a comparison between two parsable values can fail; if either side does not
            // parse for the type, such as "N/A", the result stays true. Equal bounds pass, and
            // Int32 with min "10" and max "5" returns false.
            if (JudgeIfNumberIsLegal(dataType, minValue.ToString())
                && JudgeIfNumberIsLegal(dataType, maxValue.ToString()))
            {
                if (dataType == TagDataType.DateTime)
                {
                    // DateTime bounds compare as dates, and every other type compares as double.
                    if (DateTime.Parse(minValue.ToString().Trim()) > DateTime.Parse(maxValue.ToString().Trim()))
                    {
                        isLarger = false;
                    }
                }
                else
                {
                    if (Double.Parse(minValue.ToString().Trim()) > Double.Parse(maxValue.ToString().Trim()))
                    {
                        isLarger = false;
                    }
                }
            }
            return isLarger;
        }

        /// <summary>
        /// 判断初始值
        /// </summary>
        /// <param name="inputStr">输入</param>
        /// <returns>是否正确</returns>
        public bool JudgeIfInitValueIsLegal(string inputStr)
        {
            bool ifLegal = true;

            // The value must first parse as the current type; String and Dynamic accept any text
            // here because JudgeIfNumberIsLegal has no case for them.
            if (!this.JudgeIfNumberIsLegal((DataType)this.DataType, inputStr))
            {
                return ifLegal = false;
            }

            // The range check uses int bounds. A bound that does not parse as int becomes 0. The
            // bounds are also compared as double when they and the input parse as double and the
            // maximum is above 0, as for the int bounds.
            if (this.JudgeIfIOTagHasMaxMinValue((DataType)this.DataType))
            {
                //如果有最大值和最小值
                int minValue = 0;
                int.TryParse(this.MinValue, out minValue);
                int maxValue = 0;
                int.TryParse(this.MaxValue, out maxValue);
                // Example: Float with MinValue "0", MaxValue "1.5" and input "2.5". The int bounds
                // are 0 and 0 because "1.5" is not an int, so this check passes; the double check
                // below then sees 2.5 > 1.5 and rejects the value.
                if (!this.JudgeIfInputValueIsBetweenMinAndMax(inputStr, minValue, maxValue))
                {
                    return ifLegal = false;
                }
                double minDouble;
                double maxDouble;
                double inputDouble;
                if (double.TryParse(this.MinValue, out minDouble) && double.TryParse(this.MaxValue, out maxDouble)
                    && maxDouble > 0 && double.TryParse(inputStr.Trim(), out inputDouble)
                    && (inputDouble < minDouble || inputDouble > maxDouble))
                {
                    return ifLegal = false;
                }
            }

            return ifLegal;
        }

        /// <summary>
        /// 当初始值是浮点类型时，根据小数点位数刷新初始值
        /// </summary>
        /// <param name="dataType">数据类型</param>
        /// <param name="digits">精度</param>
        public void DigitsChangeHandler(DataType dataType, string digits)
        {
            // Only Float and Double are rounded; other types keep the initial value as entered.
            if (dataType != TagDataType.Double && dataType != TagDataType.Float)
            {
                return;
            }

            int iDigits = 0;
            // A digit count such as "N/A" stops here, so the value is left unrounded.
            if (!int.TryParse(digits, out iDigits))
            {
                return; ;
            }

            double initValue;
            if (double.TryParse(this.InitValue, out initValue))
            {
                // Written to the field, not through InitValue, so this step runs no check and does
                // not touch IsModify. Math.Round rounds halves to even by default: 0.125 with 2
                // digits gives 0.12, and 1.23456 with 2 digits gives 1.23.
                this._initValue = Math.Round(initValue, iDigits).ToString();
                this.OnPropertyChanged("InitValue");
            }
        }

        /// <summary>
        /// 判断保存初始值的输入是否合法
        /// </summary>
        /// <param name="inputStr"></param>
        /// <returns></returns>
        public bool JudgeIfIsSaveInitValueIsLegal(string inputStr)
        {
            bool ifLegal = true;
            bool tempValue;
            // Only text that bool.TryParse accepts, "True" or "False" in any letter case, passes.
            if (!bool.TryParse(inputStr, out tempValue))
            {
                return ifLegal = false;
            }
            return ifLegal;
        }

        /// <summary>
        /// 判断输入值是否在最大值和最小之间
        /// </summary>
        /// <param name="inputValue">输入值</param>
        /// <param name="minValue">最小值</param>
        /// <param name="maxValue">最大值</param>
        /// <returns>是否在之间</returns>
        private bool JudgeIfInputValueIsBetweenMinAndMax(string inputValue, int minValue, int maxValue)
        {
            bool ifBetween = true;

            int inputValueInt = 0;
            // The range applies only when maxValue is above 0 and the input parses as int;
            // otherwise the value passes. Example: with min -10 and max 10, input "20" fails,
            // while "3.5" does not parse as int and passes.
            if (maxValue > 0 && int.TryParse(inputValue.Trim(), out inputValueInt))
            {
                if (inputValueInt < minValue || inputValueInt > maxValue)
                {
                    ifBetween = false;
                }
            }
            return ifBetween;
        }

        #region 通用方法

        /// <summary>
        /// 判断此IO变量是否有最大值和最小值
        /// </summary>
        /// <param name="dataType">数据类型</param>
        /// <returns>是否有最大值和最小值</returns>
        public bool JudgeIfIOTagHasMaxMinValue(DataType dataType)
        {
            bool hasMaxMinValue = false;
            // All integer types, Float, Double and DateTime have a range; Bool, Dynamic and any
            // other value, String included, do not.
            switch (dataType)
            {
                case TagDataType.SByte:
                    hasMaxMinValue = true;
                    break;

                case TagDataType.Byte:
                    hasMaxMinValue = true;
                    break;

                case TagDataType.Int16:
                    hasMaxMinValue = true;
                    break;

                case TagDataType.UInt16:
                    hasMaxMinValue = true;
                    break;

                case TagDataType.Int32:
                    hasMaxMinValue = true;
                    break;

                case TagDataType.UInt32:
                    hasMaxMinValue = true;
                    break;

                case TagDataType.Int64:
                    hasMaxMinValue = true;
                    break;

                case TagDataType.UInt64:
                    hasMaxMinValue = true;
                    break;

                case TagDataType.Float:
                    hasMaxMinValue = true;
                    break;

                case TagDataType.Double:
                    hasMaxMinValue = true;
                    break;

                case TagDataType.DateTime:
                    hasMaxMinValue = true;
                    break;

                case TagDataType.Bool:
                case TagDataType.Dynamic:
                default:

                    break;
            };

            return hasMaxMinValue;
        }

        /// <summary>
        /// 判断输入值是否符合数据类型
        /// </summary>
        /// <param name="dataType">数据类型</param>
        /// <param name="value">输入值</param>
        /// <returns>是否符合</returns>
        public bool JudgeIfNumberIsLegal(DataType dataType, string value)
        {
            // The result says whether the trimmed text parses as the given type; the parsed values
            // themselves are discarded.
            bool hasMaxMinValue = true;
            bool boolValue = false;
            sbyte sbyteValue = 0;
            byte byteValue = 0;
            Int16 int16Value = 0;
            UInt16 uint16Value = 0;
            int intValue = 0;
            uint uintValue = 0;
            long longValue = 0;
            ulong ulongValue = 0;
            float floatValue = 0;
            double doubleValue = 0;
            DateTime datetimevalue = DateTime.MinValue;

            try
            {
                // Integer types also enforce their limits through parsing, e.g. "256" fails for
                // Byte and "-1" fails for UInt32; Float, Double and DateTime parse with the
                // current culture.
                switch (dataType)
                {
                    case TagDataType.Bool:
                        if (!bool.TryParse(value.Trim(), out boolValue))
                        {
                            return hasMaxMinValue = false;
                        }
                        break;

                    case TagDataType.SByte:
                        if (!sbyte.TryParse(value.Trim(), out sbyteValue))
                        {
                            return hasMaxMinValue = false;
                        }
                        break;

                    case TagDataType.Byte:
                        if (!byte.TryParse(value.Trim(), out byteValue))
                        {
                            return hasMaxMinValue = false;
                        }
                        break;

                    case TagDataType.Int16:
                        if (!Int16.TryParse(value.Trim(), out int16Value))
                        {
                            return hasMaxMinValue = false;
                        }
                        break;

                    case TagDataType.UInt16:
                        if (!UInt16.TryParse(value.Trim(), out uint16Value))
                        {
                            return hasMaxMinValue = false;
                        }
                        break;

                    case TagDataType.Int32:
                        if (!int.TryParse(value.Trim(), out intValue))
                        {
                            return hasMaxMinValue = false;
                        }
                        break;

                    case TagDataType.UInt32:
                        if (!uint.TryParse(value.Trim(), out uintValue))
                        {
                            return hasMaxMinValue = false;
                        }
                        break;

                    case TagDataType.Int64:
                        if (!long.TryParse(value.Trim(), out longValue))
                        {
                            return hasMaxMinValue = false;
                        }
                        break;

                    case TagDataType.UInt64:
                        if (!ulong.TryParse(value.Trim(), out ulongValue))
                        {
                            return hasMaxMinValue = false;
                        }
                        break;

                    case TagDataType.Float:
                        if (!float.TryParse(value.Trim(), out floatValue))
                        {
                            return hasMaxMinValue = false;
                        }
                        break;

                    case TagDataType.Double:
                        if (!double.TryParse(value.Trim(), out doubleValue))
                        {
                            return hasMaxMinValue = false;
                        }
                        break;

                    case TagDataType.DateTime:
                        if (!DateTime.TryParse(value.Trim(), out datetimevalue))
                        {
                            return hasMaxMinValue = false;
                        }
                        break;

                    // String, Dynamic and any other type accept every value.
                    default:

                        break;
                };
            }
            catch (Exception e)
            {
                // A null value makes Trim throw; the exception is logged and the value is reported
                // as not legal.
                hasMaxMinValue = false;
                Logger.Exception(e);
            }

            return hasMaxMinValue;
        }

        #endregion 通用方法
    }
}
