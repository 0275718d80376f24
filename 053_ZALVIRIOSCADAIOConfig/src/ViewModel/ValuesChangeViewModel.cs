/*
 * Edits the value-conversion settings of one IO tag: the conversion mode, the raw value limits,
 * the engineering or linked-tag limits and the two conversion expressions. LoadModel copies these
 * settings from the wrapped IOTagViewModel into private fields, and SaveModel writes them back and
 * marks that tag as modified. Each limit setter converts the input to the tag's data type and
 * accepts it only if it keeps min ≤ max. If it is rejected, the stored value stays and a message
 * goes into FlagLinea. Choosing the linked-tag mode in ConvertTypeChanged relabels the fields,
 * looks up the linked tag and takes the engineering limits and their data type from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.VariableBrowser;
using DataType = ZALVIRIO.SCADA.IOCore.Tag.DataType;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    /// <summary>
    /// 转换值类
    /// </summary>
    public class ValuesChangeViewModel : BaseViewModel
    {

        #region 成员变量
        public object LastMinValue;
        public object LastMaxValue;
        public object LastMinEng;
        public object LastMaxEng;
        public string Flag = "";
        /// <summary>
        /// Validation message shown for the limit fields: cleared when a limit is accepted, set to
        /// a message when a bound check or conversion fails.
        /// </summary>
        public string FlagLinea = "";
        /// <summary>
        /// 数值
        /// </summary>
        private ObservableCollection<ValueTableItem> _valueTable = new ObservableCollection<ValueTableItem>();

        private List<ValueTableItem> _selectedId = new List<ValueTableItem>();

        /// <summary>
        /// 可转换方式
        /// </summary>
        public List<string> ConvertTypeStrs { get; set; } = new List<string> { "工程值->变量值", "变量值->关联变量" };

        /// <summary>
        /// Passed as the sender of ComboxChangeEvent by ComboxChangeInvoke.
        /// </summary>
        public Dictionary<string, string> ViewsTitle = new Dictionary<string, string>();
        #endregion 
        #region 构造
        public ValuesChangeViewModel(IOTagViewModel iOTagViewModel)
        {
            // IOTagDataType is fixed here from the tag's DataType, so the raw limits are always
            // converted to that type even if the tag's type changes later.
            IOTagViewModel = iOTagViewModel;
            IOTagDataType = IOAddress.ConvertToType(IOTagViewModel.DataType);
        }
        #endregion
        #region 属性

        protected override bool IsModelMap { get; set; }
        /// <summary>
        /// 转换方式
        /// </summary>
        [DisplayName("转换方式")]
        [Limitative]
        [Required]
        public string ComboxName
        {
            get => _comboxName;
            set
            {
                if (_comboxName != value)
                {
                    _comboxName = value;
                    // The new name is sent as the event sender before the property-change
                    // notification.
                    ViewChangeEvent?.Invoke(_comboxName, new EventArgs());
                    OnPropertyChanged(nameof(ComboxName));
                }
            }
        }

        #region 变量值

        /// <summary>
        /// Target type for MaxValue and MinValue, and for the engineering limits while the mode is
        /// not index 1.
        /// </summary>
        public readonly Type IOTagDataType;

        /// <summary>
        /// 最大值
        /// </summary>
        [DisplayName("最大值")]
        public object MaxValue
        {
            get
            {
                // Converts the stored value on each read; if conversion fails, the raw stored
                // object is returned unchanged.
                var temp = ConvertToTargetType(_maxValue, IOTagDataType, out bool isSucceed);
                if (isSucceed)
                {
                    return temp;
                }
                return _maxValue;
            }

            set
            {
                // Compares references, so an equal value in a new box still goes through
                // validation.
                if (_maxValue != value)
                {
                    // The first assignment is stored as given, with no conversion or bound check;
                    // LoadModel relies on this on a fresh model.
                    if (_maxValue == null)
                    {
                        _maxValue = value;
                    }
                    else
                    {
                        // On failure ConvertToTargetType returns the exception text, so t holds a
                        // string rather than null.
                        var t = ConvertToTargetType(value, IOTagDataType, out bool isSucceed) as IComparable;
                        if (isSucceed)
                        {
                            // Example with an Int32 tag and MinValue 0: "10" converts to 10, which
                            // is ≥ 0, so it is stored and IsModify is set; "-5" is rejected and
                            // the old maximum kept; "abc" fails conversion.
                            if (t.CompareTo((IComparable)Convert.ChangeType(MinValue, IOTagDataType)) >= 0)//支持小数点
                            {
                                _maxValue = Convert.ChangeType(value, IOTagDataType);
                                FlagLinea = "";
                                IsModify = true;
                            }
                            else
                            {
                                FlagLinea = "输入值非法!";
                            }
                        }
                        else
                        {
                            // Puts a slice of the conversion exception text, with colons removed,
                            // into the validation message.
                            FlagLinea = t.ToString().Substring(24, 22).Replace(":", "");
                        }
                    }
                }
                // Raised even when the input was rejected, so a bound view reads the stored value
                // back.
                OnPropertyChanged("MaxValue");
            }

        }

        /// <summary>
        /// 最小值
        /// </summary>
        [DisplayName("最小值")]
        public object MinValue
        {
            get
            {
                var temp = ConvertToTargetType(_minValue, IOTagDataType, out bool isSucceed);
                if (isSucceed)
                {
                    return temp;
                }
                return _minValue;
            }

            set
            {

                // Mirror of MaxValue: the first assignment is stored unchecked, and later values
                // must be ≤ MaxValue after conversion.
                if (_minValue != value)
                {
                    if (_minValue == null)
                    {
                        _minValue = value;
                    }
                    else
                    {
                        var t = ConvertToTargetType(value, IOTagDataType, out bool isSucceed) as IComparable;
                        if (isSucceed)
                        {
                            if (t.CompareTo((IComparable)Convert.ChangeType(MaxValue, IOTagDataType)) <= 0)//支持小数点
                            {
                                _minValue = Convert.ChangeType(value, IOTagDataType);
                                FlagLinea = "";
                                IsModify = true;
                            }
                            else
                            {
                                FlagLinea = "输入值非法!";
                            }
                        }
                        else
                        {
                            FlagLinea = t.ToString().Substring(24, 22).Replace(":", "");
                        }
                    }
                }
                OnPropertyChanged("MinValue");
            }

        }

        #endregion

        #region 工程值

        /// <summary>
        /// 最大工程值
        /// </summary>
        [DisplayName("最大工程值")]
        public object MaxEngineerValue
        {
            get => _maxEngineerValue;
            set
            {
                Type type = IOTagDataType;
                // In linked-tag mode, index 1, the engineering limits are the linked tag's limits,
                // so they are checked against LinkTagDataType set by ConvertTypeChanged.
                if (ConvertTypeStrs.IndexOf(ConvertTypeStr) == 1)
                {
                    type = LinkTagDataType;
                }
                if (_maxEngineerValue != value)
                {
                    if (_maxEngineerValue == null)
                    {
                        _maxEngineerValue = value;
                    }
                    else
                    {
                        var t = ConvertToTargetType(value, type, out bool isSucceed) as IComparable;
                        if (isSucceed)
                        {
                            // The new maximum must be ≥ the current MinEngineerValue, converted to
                            // the same type.
                            if (t.CompareTo((IComparable)Convert.ChangeType(MinEngineerValue, type)) >= 0)//支持小数点
                            {
                                _maxEngineerValue = Convert.ChangeType(value, type);
                                FlagLinea = "";
                                IsModify = true;
                            }
                            else
                            {
                                FlagLinea = "输入值非法!";
                            }
                        }
                        else
                        {
                            FlagLinea = t.ToString().Substring(24, 22).Replace(":", "");
                        }
                    }
                }
                OnPropertyChanged("MaxEngineerValue");
            }

        }

        /// <summary>
        /// 最小工程值
        /// </summary>
        [DisplayName("最小工程值")]
        public object MinEngineerValue
        {
            get => _minEngineerValue;
            set
            {
                Type type = IOTagDataType;
                // Same type choice as MaxEngineerValue; the bound check is reversed, so the new
                // minimum must be ≤ MaxEngineerValue.
                if (ConvertTypeStrs.IndexOf(ConvertTypeStr) == 1)
                {
                    type = LinkTagDataType;
                }
                if (_minEngineerValue != value)
                {
                    if (_minEngineerValue == null)
                    {
                        _minEngineerValue = value;
                    }
                    else
                    {
                        var t = ConvertToTargetType(value, type, out bool isSucceed) as IComparable;
                        if (isSucceed)
                        {
                            if (t.CompareTo((IComparable)Convert.ChangeType(MaxEngineerValue, type)) <= 0)//支持小数点
                            {
                                _minEngineerValue = Convert.ChangeType(value, type);
                                FlagLinea = "";
                                IsModify = true;
                            }
                            else
                            {
                                FlagLinea = "输入值非法!";
                            }
                        }
                        else
                        {
                            FlagLinea = t.ToString().Substring(24, 22).Replace(":", "");
                        }
                    }
                }
                OnPropertyChanged("MinEngineerValue");
            }
        }

        #endregion

        /// <summary>
        /// 转换类型
        /// </summary>
        [DisplayName("转换类型")]
        [Limitative]
        [Required]
        public string ConvertTypeStr
        {
            get => _convertTypeStr;
            set
            {
                // The field is stored before ConvertType runs, so ConvertTypeChanged reads the new
                // mode through this property.
                if (value != _convertTypeStr)
                {
                    _convertTypeStr = value;
                    ConvertType(_convertTypeStr);
                    OnPropertyChanged(nameof(ConvertTypeStr));
                }
            }
        }

        /// <summary>
        /// Returns true for an empty string without touching labels or limits. Returns false when
        /// mode index 1 is chosen but the tag has no linked tag name; in that case a message is
        /// shown and ComboxConverType is raised with a null sender. Otherwise it delegates to
        /// ConvertTypeChanged.
        /// </summary>
        private bool ConvertType(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return true;
            }
            if (ConvertTypeStrs.IndexOf(str) == 1 && string.IsNullOrEmpty(IOTagViewModel.LinkTagFullName))
            {
                ScadaWorkbenchManager.ShowMessage("请先关联变量！");
                ComboxConverType?.Invoke(null, new EventArgs());
                return false;
            }
            else
            {
                ConvertTypeChanged(str);
                return true;
            }
        }

        /// <summary>
        /// 变量值到工程值转换表达式
        /// </summary>
        [DisplayName("变量值转工程值表达式")]
        public string IOTagToEngineerExpression
        {
            get => _iOTagToEngineerExpression;
            set
            {
                if (_iOTagToEngineerExpression != value)
                {
                    _iOTagToEngineerExpression = value;
                    OnPropertyChanged("IOTagToEngineerExpression");
                }
            }
        }

        /// <summary>
        /// 工程值到变量值转换表达式
        /// </summary>
        [DisplayName("工程值转变量值表达式")]
        public string EngineerToIOTagExpression
        {
            get => _engineerToIOTagExpression;
            set
            {
                if (_engineerToIOTagExpression != value)
                {
                    _engineerToIOTagExpression = value;
                    OnPropertyChanged("EngineerToIOTagExpression");
                }
            }
        }


        /// <summary>
        /// 数值
        /// </summary>
        public ObservableCollection<ValueTableItem> ValueTable
        {
            // Only replacing the whole collection sets IsModify here; edits to items inside it do
            // not pass through this setter.
            get => _valueTable;
            set
            {
                if (_valueTable != value)
                {
                    _valueTable = value;
                    IsModify = true;
                    OnPropertyChanged("ValueTable");
                }
            }
        }

        /// <summary>
        /// 选中项
        /// </summary>
        public List<ValueTableItem> SelectedId
        {
            get => _selectedId;
            set
            {
                if (_selectedId != value)
                {
                    _selectedId = value;
                    OnPropertyChanged("SelectedId");
                }
            }
        }

        /// <summary>
        /// Caption for MaxEngineerValue; ConvertTypeChanged switches it between the engineering and
        /// linked-tag wording. The three labels below follow the same pattern.
        /// </summary>
        private string _maxEngineerValueLabel = "最大工程值:";
        public string MaxEngineerValueLabel
        {
            get => _maxEngineerValueLabel;
            set
            {
                if (value != _maxEngineerValueLabel)
                {
                    _maxEngineerValueLabel = value;
                    OnPropertyChanged(nameof(MaxEngineerValueLabel));
                }
            }
        }
        private string _minEngineerValueLabel = "最小工程值:";
        public string MinEngineerValueLabel
        {
            get => _minEngineerValueLabel;
            set
            {
                if (value != _minEngineerValueLabel)
                {
                    _minEngineerValueLabel = value;
                    OnPropertyChanged(nameof(MinEngineerValueLabel));
                }
            }
        }
        private string _iOTagToEngineerExpressionLabel = "IO变量转工程值表达式:";
        public string IOTagToEngineerExpressionLabel
        {
            get => _iOTagToEngineerExpressionLabel;
            set
            {
                if (value != _iOTagToEngineerExpressionLabel)
                {
                    _iOTagToEngineerExpressionLabel = value;
                    OnPropertyChanged(nameof(IOTagToEngineerExpressionLabel));
                }
            }
        }
        private string _engineerToIOTagExpressionLabel = "工程值转IO变量表达式:";
        public string EngineerToIOTagExpressionLabel
        {
            get => _engineerToIOTagExpressionLabel;
            set
            {
                if (value != _engineerToIOTagExpressionLabel)
                {
                    _engineerToIOTagExpressionLabel = value;
                    OnPropertyChanged(nameof(EngineerToIOTagExpressionLabel));
                }
            }
        }

        #endregion
        #region 索引属性
        public IOTagViewModel IOTagViewModel { get; set; }
        /// <summary>
        /// Holds either a view model from the window view-model map or an ITag from the server
        /// project; it is dynamic so GetPropertyValue can be called on either.
        /// </summary>
        private dynamic LinkTag
        {
            get;
            set;
        }
        /// <summary>
        /// Set only in ConvertTypeChanged's linked-tag branch; stays null if the lookup or type
        /// detection fails.
        /// </summary>
        private Type LinkTagDataType
        {
            get;
            set;
        }
        #endregion

        #region 事件

        /// <summary>
        /// 界面切换事件
        /// </summary>
        public event EventHandler ViewChangeEvent;

        /// <summary>
        /// 数值界面转换事件
        /// </summary>
        public event EventHandler ComboxChangeEvent;

        /// <summary>
        /// 转换方式修改不兼容，弹框
        /// </summary>
        public event EventHandler ComboxConverType;


        /// <summary>
        /// Raised at the end of ConvertTypeChanged with the mode string as sender, once limits and
        /// labels are updated.
        /// </summary>
        public event EventHandler BDCCheckEvent;
        #endregion
        #region Method

        #region 属性改变值

        /// <summary>
        /// Wraps Convert.ChangeType so callers branch on isSucceed instead of catching; on failure
        /// the exception text is returned as the value.
        /// </summary>
        private object ConvertToTargetType(object value, Type targetType, out bool isSucceed)
        {
            try
            {
                var t = Convert.ChangeType(value, targetType);
                isSucceed = true;
                return t;
            }
            catch (Exception e)
            {
                isSucceed = false;
                return e.ToString();
            }
        }

        #endregion
        public override void LoadModel()
        {
            if (IOTagViewModel != null)
            {
                try
                {
                    // The mode is set first, which makes ConvertTypeChanged load limits and labels
                    // for that mode. The engineering limits are then overwritten just below unless
                    // they were taken from a linked tag.
                    // MaxValue is assigned before MinValue; on a fresh model both go through the
                    // unchecked first-assignment path.
                    ConvertTypeStr = ConvertTypeStrs[IOTagViewModel.ConvertType];
                    // Assigned through the setters, so a stored value that cannot be converted
                    // still lands in the field but reads back unconverted.
                    MaxValue = IOTagViewModel.MaxValue;
                    MinValue = IOTagViewModel.MinValue;
                    // In linked-tag mode with a resolved linked tag, the engineering limits read
                    // from that tag are kept rather than replaced by the stored ones.
                    if (ConvertTypeStrs.IndexOf(ConvertTypeStr) != 1 || LinkTag == null)
                    {
                        _minEngineerValue = IOTagViewModel.MinEngineerValue;
                        _maxEngineerValue = IOTagViewModel.MaxEngineerValue;
                    }
                    // The expressions go straight into the backing fields, so no property-change
                    // notification is raised for them.
                    _iOTagToEngineerExpression = IOTagViewModel.IOTagToEngineerExpression;
                    _engineerToIOTagExpression = IOTagViewModel.EngineerToIOTagExpression;
                }
                catch (Exception e)
                {
                    // Any load failure, including a ConvertType index outside the mode list, is
                    // rethrown with its message extended.
                    throw new Exception(e.Message + "加载出现错误");
                }
            }
        }

        public override void SaveModel()
        {
            if (IOTagViewModel != null)
            {
                // Stores the mode as its index in ConvertTypeStrs, which is -1 if the current text
                // is not in the list.
                IOTagViewModel.ConvertType = ConvertTypeStrs.IndexOf(ConvertTypeStr);
                IOTagViewModel.MaxValue = MaxValue.ToString();
                IOTagViewModel.MinValue = MinValue.ToString();
                // Engineering limits are written back only in mode 0; in linked-tag mode they
                // belong to the linked tag and are not copied onto this tag.
                if (ConvertTypeStrs.IndexOf(ConvertTypeStr) == 0)
                {
                    IOTagViewModel.MaxEngineerValue = MaxEngineerValue;
                    IOTagViewModel.MinEngineerValue = MinEngineerValue;
                }
                IOTagViewModel.EngineerToIOTagExpression = EngineerToIOTagExpression;
                IOTagViewModel.IOTagToEngineerExpression = IOTagToEngineerExpression;
                IOTagViewModel.IsModify = true;
            }
        }

        /// <summary>
        /// Defaults to Double. A view model supplies its DataType property, and an ITag's ClassType
        /// string is mapped to a data type. Any exception is logged and null is returned.
        /// </summary>
        private Type GetLinkTagDataType()
        {
            Type type = null;
            try
            {
                DataType dataType = DataType.Double;
                if (LinkTag is BaseViewModel)
                {
                    // A null DataType leaves the Double default in place.
                    var tag = LinkTag.GetPropertyValue("DataType");
                    if (tag != null)
                    {
                        dataType = (DataType)tag;
                    }
                }
                else if (LinkTag is ITag)
                {
                    dataType = DataTypeHelper.GetTagDataTypeFromClassType((string)LinkTag.GetPropertyValue("ClassType"));
                }
                type = IOAddress.ConvertToType(dataType);
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
            return type;
        }

        public void ConvertTypeChanged(string str)
        {
            // Branches on the current ConvertTypeStr, not on str; any index other than 0,
            // including -1 for unknown text, takes the linked-tag branch.
            if (ConvertTypeStrs.IndexOf(ConvertTypeStr) == 0)
            {
                MaxEngineerValueLabel = "最大工程值:";
                MinEngineerValueLabel = "最小工程值:";
                IOTagToEngineerExpressionLabel = "IO变量转工程值表达式:";
                EngineerToIOTagExpressionLabel = "工程值转IO变量表达式:";
                // Returning to mode 0 restores the engineering limits saved on the tag, replacing
                // any values taken from a linked tag.
                this._maxEngineerValue = IOTagViewModel.MaxEngineerValue;
                this._minEngineerValue = IOTagViewModel.MinEngineerValue;
            }
            else
            {
                MaxEngineerValueLabel = "关联变量最大值:";
                MinEngineerValueLabel = "关联变量最小值:";
                IOTagToEngineerExpressionLabel = "关联变量转IO变量表达式:";
                EngineerToIOTagExpressionLabel = "IO变量转关联变量表达式:";
                // The open view model of the linked tag is tried first; the server project's
                // object table is the fallback.
                LinkTag = ScadaWindowManager.GetViewModelMap().SearchViewModel(IOTagViewModel.LinkTagFullName);
                if (LinkTag == null && ServerHostManager.GetServerHost()?.Project?.Objects?.ContainsKey(IOTagViewModel.LinkTagFullName) == true)
                {
                    LinkTag = ServerHostManager.GetServerHost()?.Project?.Objects[IOTagViewModel.LinkTagFullName] as ITag;
                }
                if (LinkTag == null)
                {
                    ScadaWorkbenchManager.ShowMessage("关联变量" + IOTagViewModel.LinkTagFullName + "不存在!");
                    // Returns before the property-change notifications and BDCCheckEvent, so the
                    // previous limits and LinkTagDataType stay as they were.
                    return;
                }
                // Written to the fields directly so the setters' bound checks are skipped; the
                // linked tag's own limits are taken as they are.
                _maxEngineerValue = LinkTag?.GetPropertyValue("MaxValue");
                _minEngineerValue = LinkTag?.GetPropertyValue("MinValue");
                LinkTagDataType = GetLinkTagDataType();
            }
            // Both notifications are needed because the limits were changed through the backing
            // fields, which raise nothing.
            OnPropertyChanged(nameof(MaxEngineerValue));
            OnPropertyChanged(nameof(MinEngineerValue));
            BDCCheckEvent?.Invoke(str, new EventArgs());
        }

        internal void ComboxChangeInvoke()
        {
            ComboxChangeEvent?.Invoke(ViewsTitle, new EventArgs());
        }
        private object _maxValue;

        private object _minValue;

        private object _maxEngineerValue;

        private object _minEngineerValue;

        private string _convertTypeStr;

        private string _comboxName;

        /// <summary>
        /// 变量值到工程值转换表达式
        /// </summary>
        private string _iOTagToEngineerExpression;


        /// <summary>
        /// 工程值到变量值转换表达式
        /// </summary>
        private string _engineerToIOTagExpression;

        #endregion

    }

}
