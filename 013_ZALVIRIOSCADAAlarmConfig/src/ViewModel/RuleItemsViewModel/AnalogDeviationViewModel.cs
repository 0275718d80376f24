/*
 * Backs one row of the deviation alarm grid, mirroring a DeviationRuleItem. LoadModel copies the
 * item into bindable properties and creates the four choose/delete commands, and SaveModel writes
 * the properties back. Setters raise change notifications only when the value differs. Name edits
 * are validated and checked for duplicates against the parent AnalogDeviationDatagridViewModel,
 * which is also told about renames and, through its IsEndit flag, about Enable changes. The choose
 * commands open the variable browser and store the selected tag path in LimitValue or
 * DeviationValue, which may hold either such a path or a literal value.
 */
using ZALVIRIO.SCADA.Alarm.Helper;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;

using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.VariableBrowser;


using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel
{
    public class AnalogDeviationViewModel : BaseCustomDataGridRow
    {
        /// <summary>
        /// Reused by JudgeIfInputStrIsLegal as the final name check.
        /// </summary>
        private IsNameAttribute IsNameAttribute = new IsNameAttribute();
        /// <summary>
        /// While true, the Name setter does not report a rename to the parent or mark the row
        /// modified.
        /// </summary>
        public bool FirstLoad;

        private bool _Enable;

        /// <summary>
        /// 偏差值是系统定值还是自定值
        /// </summary>
        public bool IsSysRule { get; set; } = true;

        private string _Name;

        private object _LimitValue;

        private object _DeviationValue;

        private Dictionary<int, string> _DicAlarmLevel = new Dictionary<int, string>();

        private string _AlarmLevelText;
        private int _AlarmLevel;

        private string _AlarmContent;

        private string _Description;

        protected override bool IsModelMap { get; set; } = true;


        /// <summary>
        /// A null item is replaced by a new DeviationRuleItem. Parent is set before LoadModel
        /// because the Enable and Name setters that LoadModel triggers read the parent.
        /// </summary>
        public AnalogDeviationViewModel(AnalogDeviationDatagridViewModel parent, DeviationRuleItem deviationRuleItem)
        {
            this.Parent = parent;
            if (deviationRuleItem == null)
            {
                deviationRuleItem = new DeviationRuleItem();
            }
            Model = deviationRuleItem;
            LoadModel();
        }

        /// <summary>
        /// Bound as the enable source of the Name column.
        /// </summary>
        public bool IsSysRuleEdit { get; set; }

        public UICommand ChooseLimitValueUICommand
        {
            get;
            set;
        }
        public UICommand DeleteLimitValueUICommand
        {
            get;
            set;
        }

        public UICommand ChooseDeviationValueUICommand
        {
            get;
            set;
        }
        public UICommand DeleteDeviationValueUICommand
        {
            get;
            set;
        }


        [CustomDatagridCol(ColumnType.CheckBox, "是否启用", "Enable", MinWidth = 50)]
        public bool Enable
        {
            get { return _Enable; }
            set
            {
                try
                {
                    // Enabling sets the parent's IsEndit to true; disabling sets it from
                    // JudegAnalogDeviationEdit. The new value is stored before the parent is
                    // touched, so it is kept even when an exception from the parent is logged.
                    if (value != _Enable)
                    {
                        _Enable = value;
                        var parentViewModel = this.Parent as AnalogDeviationDatagridViewModel;
                        if (value)
                        {
                            if (parentViewModel != null)
                            {
                                parentViewModel.IsEndit = true;
                            }
                        }
                        else
                        {
                            if (parentViewModel != null)
                            {
                                if (parentViewModel.JudegAnalogDeviationEdit())
                                {
                                    parentViewModel.IsEndit = true;
                                }
                                else
                                {
                                    parentViewModel.IsEndit = false;
                                }
                            }
                            OnPropertyChanged("Enable");
                        }

                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                }

            }
        }

        [CustomDatagridCol(ColumnType.TextBox, "类型", "Name", IsEnableSource = "IsSysRuleEdit", MinWidth = 90)]
        public override string Name
        {
            get { return _Name; }
            set
            {
                // Checks run in order. A name that fails JudgeIfInputStrIsLegal, or that the
                // parent's CheckExistSameName reports as taken, is dropped silently and the old
                // value stays. Only after the first assignment and outside FirstLoad does the
                // parent get ModifyTagNameHandler(old, new) and the row become modified.
                if (value != _Name)
                {
                    //判断输入的字符是否合法
                    if (!JudgeIfInputStrIsLegal(value))
                    {
                        return;
                    }
                    //判断数据中是否存在相同名字
                    var analogDeviationVMInstance = this.Parent as AnalogDeviationDatagridViewModel;
                    if (analogDeviationVMInstance != null && analogDeviationVMInstance.CheckExistSameName(value))
                    {
                        return;
                    }
                    if (!FirstLoad && !string.IsNullOrEmpty(_Name))
                    {
                        analogDeviationVMInstance.ModifyTagNameHandler(_Name, value);
                        IsModify = true;
                    }
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        [Common.Reference.Reference("限定值", false, ConvertType = typeof(AlarmRefConverter))]
        [CustomDatagridCol(ColumnType.Other, "目标值", "LimitValue", MinWidth = 90, ChooseButtonCommand = "ChooseLimitValueUICommand", DeleteButtonCommand = "DeleteLimitValueUICommand")]
        public object LimitValue
        {
            get { return _LimitValue; }
            set
            {
                // Because the type is object, != compares references, so an equal but separately
                // boxed value still counts as a change and raises a notification.
                if (value != _LimitValue)
                {
                    _LimitValue = value;
                    OnPropertyChanged("LimitValue");
                }
            }
        }

        [Common.Reference.Reference("偏差值", false, ConvertType = typeof(AlarmRefConverter))]
        [CustomDatagridCol(ColumnType.Other, "偏差值", "DeviationValue", MinWidth = 90, ChooseButtonCommand = "ChooseDeviationValueUICommand", DeleteButtonCommand = "DeleteDeviationValueUICommand")]
        public object DeviationValue
        {
            get
            {
                return _DeviationValue;
            }
            set
            {
                if (value != _DeviationValue)
                {
                    // Negative numbers are refused silently. For example, "-2" is ignored and
                    // "1.5" is stored, while a tag path from the browser does not parse and is
                    // stored as is. Parsing uses double.TryParse with the current culture.
                    var convertDouble = value;
                    if (double.TryParse(convertDouble == null ? null : convertDouble.ToString(), out var number))
                    {
                        if (number < 0)
                        {
                            return;
                        }
                    }
                    _DeviationValue = value;
                    OnPropertyChanged("DeviationValue");
                }
            }
        }



        public Dictionary<int, string> DicAlarmLevel
        {
            get { return _DicAlarmLevel; }
            set
            {
                if (value != _DicAlarmLevel)
                {
                    _DicAlarmLevel = value;
                    OnPropertyChanged("DicAlarmLevel");
                }
            }
        }

        public string AlarmLevelText
        {
            get { return _AlarmLevelText; }
            set
            {
                if (value != _AlarmLevelText)
                {
                    _AlarmLevelText = value;
                    OnPropertyChanged("AlarmLevelText");
                }
            }
        }

        [CustomDatagridCol(ColumnType.ComboBox, "级别", "AlarmLevel", MinWidth = 90, ComboBoxItemSource = "DicAlarmLevel", ComboBoxTxtDataSource = "AlarmLevelText")]
        public int AlarmLevel
        {
            get { return _AlarmLevel; }
            set
            {
                if (value != _AlarmLevel)
                {
                    _AlarmLevel = value;
                    // The text is the enum member name, or the number itself when no member has
                    // that value.
                    AlarmLevelText = ((AlarmLevel)value).ToString();
                    OnPropertyChanged("AlarmLevel");
                }
            }
        }

        [CustomDatagridCol(ColumnType.TextBox, "报警内容", "AlarmContent", MinWidth = 90)]
        public string AlarmContent
        {
            get { return _AlarmContent; }
            set
            {
                if (value != _AlarmContent)
                {
                    _AlarmContent = value;
                    OnPropertyChanged("AlarmContent");
                }
            }
        }

        [CustomDatagridCol(ColumnType.TextBox, "描述", "Description", MinWidth = 90)]
        public string Description
        {
            get { return _Description; }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// The copy joins the same parent, so setting Enable on it updates the parent's IsEndit.
        /// Name, LimitValue and IsSysRule are not copied and stay at their defaults.
        /// </summary>
        public AnalogDeviationViewModel Clone()
        {
            AnalogDeviationViewModel m = new AnalogDeviationViewModel(this.Parent as AnalogDeviationDatagridViewModel, null);

            m.Enable = this.Enable;
            m.DeviationValue = this.DeviationValue;
            m.AlarmLevelText = this.AlarmLevelText;
            m.AlarmLevel = this.AlarmLevel;
            m.AlarmContent = this.AlarmContent;
            m.Description = this.Description;
            return m;
        }

        private object ChooseLimitValue(params object[] paremeters)
        {
            try
            {
                // The browser is limited to real-time database and user-manager variables. An
                // empty result, such as a cancelled dialog, leaves LimitValue unchanged. Errors
                // are logged and shown, and the command always returns null.
                var tagFullName = UICmdContainer.GetInstance().OpenBrowser(new List<ModuleType>
                {
                    ModuleType.RealTimeDatabase,
                    ModuleType.UserManager
                }
                    , null, null, default(ValueEnum));
                if (string.IsNullOrEmpty(tagFullName))
                {
                    return null;
                }
                LimitValue = tagFullName;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "关联变量出现异常");
            }

            return null;
        }
        private object DeleteLimitValue(params object[] paremeters)
        {
            // The explicit notification covers the case where the value was already null and the
            // setter raised nothing.
            LimitValue = null;
            OnPropertyChanged("LimitValue");
            return null;
        }

        private object ChooseDeviationValue(params object[] paremeters)
        {
            try
            {
                // Same browse flow as ChooseLimitValue, but the chosen path goes through the
                // DeviationValue setter, whose negative-number check a non-numeric path does not
                // trip.
                var tagFullName = UICmdContainer.GetInstance().OpenBrowser(new List<ModuleType>
                {
                    ModuleType.RealTimeDatabase,
                    ModuleType.UserManager
                }
                    , null, null, default(ValueEnum));
                if (string.IsNullOrEmpty(tagFullName))
                {
                    return null;
                }
                DeviationValue = tagFullName;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "关联变量出现异常");
            }

            return null;
        }
        private object DeleteDeviationValue(params object[] paremeters)
        {
            DeviationValue = null;
            OnPropertyChanged("DeviationValue");
            return null;
        }
        public override void LoadModel()
        {
            // The level dictionary and all four commands are created before the model check, so
            // they exist even when Model is not a DeviationRuleItem.
            DicAlarmLevel = EnumHelper.ConvertEnumToDictionary<AlarmLevel, int, string>();

            ChooseLimitValueUICommand = new UICommand(ChooseLimitValue);
            DeleteLimitValueUICommand = new UICommand(DeleteLimitValue);

            ChooseDeviationValueUICommand = new UICommand(ChooseDeviationValue);
            DeleteDeviationValueUICommand = new UICommand(DeleteDeviationValue);

            DeviationRuleItem curModel = Model as DeviationRuleItem;
            if (curModel == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            // Values go through the public setters, so Enable updates the parent's IsEndit and
            // Name is validated. A loaded name that is illegal or already taken leaves this row's
            // Name null. Since the stored name starts empty, loading never reports a rename.
            IsSysRule = curModel.IsSysRule;
            Enable = curModel.Enable;
            Name = curModel.Name;
            LimitValue = curModel.LimitValue;
            DeviationValue = curModel.DeviationValue;
            AlarmLevel = (int)curModel.AlarmLevel;
            // Set again after AlarmLevel because that setter refreshes the text only on a change.
            // A level of 0 equals the field's default, so without this line the text would stay
            // unset.
            AlarmLevelText = curModel.AlarmLevel.ToString();
            Description = curModel.Description;
            AlarmContent = curModel.AlarmContent;
        }

        public override void SaveModel()
        {
            DeviationRuleItem curModel = Model as DeviationRuleItem;
            if (curModel == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            // All eight values are copied back as held. LimitValue and DeviationValue keep
            // whatever object they contain, tag path or literal, and a Name rejected at load is
            // saved as null.
            curModel.IsSysRule = IsSysRule;
            curModel.Enable = Enable;
            curModel.LimitValue = LimitValue;
            curModel.DeviationValue = DeviationValue;
            curModel.AlarmLevel = (AlarmLevel)AlarmLevel;
            curModel.Description = Description;
            curModel.Name = Name;
            curModel.AlarmContent = AlarmContent;
        }

        /// <summary>
        /// Returns false for null or empty text, any whitespace anywhere, or digits only;
        /// everything else is decided by IsNameAttribute.IsValid. For example, "Tag 1" and "123"
        /// fail here, while "A123" is passed on to the attribute.
        /// </summary>
        public bool JudgeIfInputStrIsLegal(string inputStr)
        {
            bool IfNavigation = true;

            /*判断输入的字符串是否为空*/
            if (string.IsNullOrEmpty(inputStr))
            {
                return IfNavigation = false;
            }

            /*判断字符串中是否包含空格*/
            string trim_Mode = "\\s";
            Regex trim_Reg = new Regex(trim_Mode);
            bool trim_bol = trim_Reg.IsMatch(inputStr);

            if (trim_bol)
            {
                return IfNavigation = false;
            }

            /*是否全部为数字*/
            var regex = "^\\d{1,}$";
            Regex reg = new Regex(regex);
            bool bol = reg.IsMatch(inputStr);
            if (bol)
            {
                return IfNavigation = false;
            }

            if (!IsNameAttribute.IsValid(inputStr))
            {
                return IfNavigation = false;
            }
            return IfNavigation;
        }

        /// <summary>
        /// True when another row with a different name links the given tag path as its LimitValue.
        /// The comparison is by string value, since LimitValue is typed as object.
        /// </summary>
        public bool JudgelLinkTagFullNameExit(string TagPath)
        {
            bool IsRepeatName = false;
            var CurViewModelTemp = this.Parent as AnalogDeviationDatagridViewModel;
            try
            {
                // Rows are told apart by Name, so this row is excluded by matching its own name. A
                // null TagPath matches rows whose LimitValue is null. The method reads the
                // parent's rows, so it needs Parent to be an AnalogDeviationDatagridViewModel.
                if (CurViewModelTemp.ChildViewModels != null)
                {
                    foreach (var item in CurViewModelTemp.ChildViewModels)
                    {
                        var childViewModelTemp = item as AnalogDeviationViewModel;

                        if (string.Equals(childViewModelTemp.LimitValue?.ToString(), TagPath))
                        {
                            if (childViewModelTemp.Name != this.Name)
                            {
                                IsRepeatName = true;
                                break;
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                throw;
            }
            return IsRepeatName;
        }
    }
}
