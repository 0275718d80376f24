/*
 * Backs one row of an analog-limit alarm table: each AnalogLimitViewModel wraps an
 * AnalogCalculatorRuleItem and shows its enable flag, name, limit value, trigger type, alarm
 * level, content and description as grid columns. The constructor builds the dropdown dictionaries
 * and commands, then calls LoadModel to copy the rule item into the bound properties. SaveModel
 * writes them back, casting the integer dropdown values to their enums. Edits to Enable and Name
 * call into the parent AnalogLimitDatagridViewModel, which checks duplicate names, propagates
 * renames and keeps its IsEndit flag current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.VariableBrowser;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel
{
    public class AnalogLimitViewModel : BaseCustomDataGridRow
    {
        /// <summary>
        /// Shared validator used as the last check in JudgeIfInputStrIsLegal, after the empty,
        /// whitespace and all-digit checks.
        /// </summary>
        private ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute.IsNameAttribute IsNameAttribute = new ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute.IsNameAttribute();
        /// <summary>
        /// Returns true so the base row class treats this row as mapped to its Model.
        /// </summary>
        protected override bool IsModelMap { get; set; } = true;
        /// <summary>
        /// When true, a rename in the Name setter is not passed to the parent's
        /// ModifyTagNameHandler and does not set IsModify.
        /// </summary>
        public bool FirstLoad = false;

        /// <summary>
        /// A null rule item is replaced by a new AnalogCalculatorRuleItem, so Model is never null
        /// after construction and LoadModel always has something to read.
        /// </summary>
        public AnalogLimitViewModel(AnalogLimitDatagridViewModel parent, AnalogCalculatorRuleItem analogCalculatorRuleItem)
        {
            this.Parent = parent;
            if (analogCalculatorRuleItem == null)
            {
                analogCalculatorRuleItem = new AnalogCalculatorRuleItem();
            }
            Model = analogCalculatorRuleItem;
            // The trigger dropdown lists the CalculationType enum as value-to-text pairs, minus
            // the two keys removed below.
            DicCalculationType = ZALVIRIO.SCADA.Helper.EnumHelper.ConvertEnumToDictionary<CalculationType, int, string>();
            // Removes the entry with key 1 and the 越下下限 entry, so neither can be picked in this
            // grid.
            DicCalculationType.Remove(1);
            DicCalculationType.Remove((int)ZALVIRIO.SCADA.Alarm.Rules.CalculationType.越下下限);

            DicAlarmLevel = ZALVIRIO.SCADA.Helper.EnumHelper.ConvertEnumToDictionary<AlarmLevel, int, string>();
            // Both commands are named in the LimitValue column attribute as its choose and delete
            // buttons.
            this.ChooseLimitValueUICommand = new UICommon.Interfaces.UICommand(new DelegateCommand(ChooseLimitValue));
            this.DeleteLimitValueUICommand = new UICommon.Interfaces.UICommand(new DelegateCommand(DeleteLimitValue));
            // LoadModel runs last, after the dictionaries and commands exist.
            LoadModel();
        }

        /// <summary>
        /// 选择限定值
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object ChooseLimitValue(params object[] paremeters)
        {
            // Any exception from the browser is logged, shown to the user and then swallowed, so
            // the command always returns null.
            try
            {
                // Opens the variable browser restricted to the Variable and Develop module types
                // and returns the chosen name.
                string rtdName = UICmdContainer.GetInstance().OpenBrowser(new List<ModuleType>() { ModuleType.Variable, ModuleType.Develop });
                // An empty or null result, for example when the dialog is closed without a choice,
                // leaves LimitValue unchanged.
                if (string.IsNullOrEmpty(rtdName))
                {
                    return null;
                }
                this.LimitValue = rtdName;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "关联变量出现异常");
            }
            return null;
        }

        /// <summary>
        /// 删除LimitVAlue
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object DeleteLimitValue(params object[] paremeters)
        {
            // Clears the limit so the row no longer refers to any variable.
            this.LimitValue = null;
            OnPropertyChanged("LimitValue");
            return null;
        }

        #region Model

        /// <summary>
        /// Copied from the rule item in LoadModel, and named by the Name column as its read-only
        /// source.
        /// </summary>
        public bool IsSysRule { get; set; }

        /// <summary>
        /// 在修改【系统规则】时，修改触发限值时开闭本条目
        /// </summary>
        public bool IsSysRuleEdit { get; set; }

        /// <summary>
        /// 里面的值对应配置菜单啥那个的关联变量和删除按钮
        /// </summary>
        public UICommon.Interfaces.UICommand ChooseLimitValueUICommand
        {
            get; set;
        }
        public UICommon.Interfaces.UICommand DeleteLimitValueUICommand
        {
            get; set;
        }

        /// <summary>
        /// Backing field for Enable; it is assigned before the parent is notified.
        /// </summary>
        private bool _Enable;

        [ZALVIRIO.SCADA.UICommon.View.CustomDatagridColAttribute(UICommon.View.ColumnType.复选框, "是否启用", "Enable", MinWidth = 50)]
        public bool Enable
        {
            get
            {
                return _Enable;
            }
            set
            {
                try
                {
                    // Assigning the value it already holds does nothing, so the parent is not
                    // asked again.
                    if (value != _Enable)
                    {
                        _Enable = value;
                        var parent = this.Parent as AnalogLimitDatagridViewModel;
                        // Turning a row on always sets the parent's IsEndit to true.
                        if (value == true)
                        {
                            if (parent != null)
                            {
                                parent.IsEndit = true;
                            }
                        }
                        else
                        {
                            // Turning a row off leaves the decision to the parent: IsEndit takes
                            // whatever JudegAnalogLimitEdit returns.
                            if (parent != null)
                            {
                                if (parent.JudegAnalogLimitEdit())
                                {
                                    parent.IsEndit = true;
                                }
                                else
                                {
                                    parent.IsEndit = false;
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


        private string _Name;

        /// <summary>
        /// The Name cell names IsSysRule as its read-only source.
        /// </summary>
        [ZALVIRIO.SCADA.UICommon.View.CustomDatagridColAttribute(UICommon.View.ColumnType.文本框, "类型", "Name", IsReadOnlySource = "IsSysRule", MinWidth = 90)]
        public override string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (value != _Name)
                {
                    // An illegal name is rejected silently, with no message and no change event,
                    // so the cell keeps the old value. Because LoadModel also goes through this
                    // setter, a stored name that fails these checks leaves _Name null.
                    if (!JudgeIfInputStrIsLegal(value))
                    {
                        return;
                    }

                    var parent = this.Parent as AnalogLimitDatagridViewModel;
                    // A name already used by another row in the parent is rejected the same silent
                    // way.
                    if (parent != null && parent.CheckExistSameName(value))
                    {
                        return;
                    }
                    //FirstLoad  true 表示第一次初始化，此时不用修改
                    if (!FirstLoad && !string.IsNullOrEmpty(_Name))
                    {
                        parent.ModifyTagNameHandler(_Name, value);
                        IsModify = true;
                    }

                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private Dictionary<int, string> _dicCalculationType = new Dictionary<int, string>();
        private string _calculationTypeText;
        private int _calculationType;

        /// <summary>
        /// Held as object so it can keep whatever the rule item's LimitValue holds, such as a
        /// variable name chosen in the browser.
        /// </summary>
        private object _LimitValue;

        /// <summary>
        /// Rendered as a linked-variable cell with choose and delete buttons bound to the two
        /// commands. The reference attribute uses AlarmRefConverter for this value.
        /// </summary>
        [ZALVIRIO.SCADA.UICommon.View.CustomDatagridCol(UICommon.View.ColumnType.关联变量带删, "限值", "LimitValue", MinWidth = 90,ChooseButtonCommand = "ChooseLimitValueUICommand",DeleteButtonCommand= "DeleteLimitValueUICommand")]
        [ZALVIRIO.SCADA.Common.Reference.ReferenceAttribute("限定值", false, ConvertType = typeof(ZALVIRIO.SCADA.Alarm.Helper.AlarmRefConverter))]
        public object LimitValue
        {
            get
            {
                return _LimitValue;
            }
            set
            {
                if (value != _LimitValue)
                {
                    _LimitValue = value;
                    OnPropertyChanged("LimitValue");
                }
            }
        }

        public Dictionary<int, string> DicCalculationType
        {
            get
            {
                return _dicCalculationType;
            }

            set
            {
                if (value != _dicCalculationType)
                {
                    _dicCalculationType = value;
                    OnPropertyChanged("DicCalculationType");
                }
            }
        }

        /// <summary>
        /// 当前选中的报警计算类型
        /// </summary>
        public string CalculationTypeText
        {
            get
            {
                return _calculationTypeText;
            }

            set
            {
                if (value != _calculationTypeText)
                {
                    _calculationTypeText = value;
                    OnPropertyChanged("CalculationTypeText");
                }
            }
        }

        /// <summary>
        /// The trigger dropdown takes its items from DicCalculationType and its text from
        /// CalculationTypeText. It names IsSysRuleEdit as its enable source.
        /// </summary>
        [ZALVIRIO.SCADA.UICommon.View.CustomDatagridColAttribute(UICommon.View.ColumnType.下拉框, "触发", "CalculationType", MinWidth = 90, ComboBoxItemSource = "DicCalculationType", ComboBoxTxtDataSource = "CalculationTypeText", IsEnableSource = "IsSysRuleEdit")]
        public int CalculationType
        {
            get
            {
                return _calculationType;
            }

            set
            {
                if (value != _calculationType)
                {
                    _calculationType = value;
                    OnPropertyChanged("CalculationType");

                    // Keeps the text in step with the number by casting to the enum and taking its
                    // member name, for example Invalid gives "Invalid". This runs only when the
                    // number actually changes.
                    this.CalculationTypeText = ((CalculationType)value).ToString();
                }
            }
        }

        private Dictionary<int, string> _dicAlarmLevel = new Dictionary<int, string>();
        public Dictionary<int, string> DicAlarmLevel
        {
            get
            {
                return _dicAlarmLevel;
            }

            set
            {
                if (value != _dicAlarmLevel)
                {
                    _dicAlarmLevel = value;
                    OnPropertyChanged("DicAlarmLevel");
                }
            }
        }

        private string _alarmLevelText;
        /// <summary>
        /// 当前选中的报警等级
        /// </summary>
        public string AlarmLevelText
        {
            get
            {
                return _alarmLevelText;
            }

            set
            {
                if (value != _alarmLevelText)
                {
                    _alarmLevelText = value;
                    OnPropertyChanged("AlarmLevelText");
                }
            }
        }
        private int _alarmLevel;
        /// <summary>
        /// The level dropdown takes its items from DicAlarmLevel and its text from AlarmLevelText.
        /// </summary>
        [ZALVIRIO.SCADA.UICommon.View.CustomDatagridColAttribute(UICommon.View.ColumnType.下拉框, "级别", "AlarmLevel", MinWidth = 90, ComboBoxItemSource = "DicAlarmLevel", ComboBoxTxtDataSource = "AlarmLevelText")]
        public int AlarmLevel
        {
            get
            {
                return _alarmLevel;
            }

            set
            {
                if (value != _alarmLevel)
                {
                    _alarmLevel = value;
                    // Same pattern as CalculationType: the enum member name of the new level
                    // becomes the displayed text.
                    this.AlarmLevelText = ((AlarmLevel)value).ToString();
                    OnPropertyChanged("AlarmLevel");
                }
            }
        }


        private string _alarmContent;

        [ZALVIRIO.SCADA.UICommon.View.CustomDatagridColAttribute(UICommon.View.ColumnType.文本框, "报警内容", "AlarmContent", MinWidth = 90)]
        public string AlarmContent
        {
            get
            {
                return _alarmContent;
            }
            set
            {
                if (value != _alarmContent)
                {
                    _alarmContent = value;
                    OnPropertyChanged("AlarmContent");
                }
            }
        }

        private string _description;

        [ZALVIRIO.SCADA.UICommon.View.CustomDatagridColAttribute(UICommon.View.ColumnType.文本框, "描述", "Description", MinWidth = 90)]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }


        #endregion

        /// <summary>
        /// 克隆一个数据源
        /// </summary>
        /// <returns></returns>
        public AnalogLimitViewModel Clone()
        {
            // The copy starts from a fresh rule item, so Name, LimitValue and IsSysRule come from
            // what LoadModel read from that new item, not from this row.
            AnalogCalculatorRuleItem item = new AnalogCalculatorRuleItem();

            // The copy shares this row's parent. Setting Enable in the initializer runs its setter
            // and so updates the parent's IsEndit.
            AnalogLimitViewModel model = new AnalogLimitViewModel(this.Parent as AnalogLimitDatagridViewModel, item)
            {
                Enable = this.Enable,
                CalculationType = this.CalculationType,
                CalculationTypeText = this.CalculationTypeText,
                AlarmLevelText =this.AlarmLevelText,
                AlarmLevel = this.AlarmLevel,
                AlarmContent=this.AlarmContent,
                Description=this.Description,
               
              
            };

            return model;
        }

        /// <summary>
        /// 仅判断特殊字符和空格以及纯数字的情况
        /// </summary>
        /// <param name="inputStr"></param>
        /// <returns></returns>
        public bool JudgeIfInputStrIsLegal(string inputStr)
        {
            // Checks run in order, and the first failure returns false. "" fails the empty check,
            // "a b" fails the whitespace check and "123" fails the all-digits check. "A1" passes
            // those three and is then judged by IsNameAttribute.
            bool result = true;
            //检验名称是否为空
            if (string.IsNullOrEmpty(inputStr))
            {
                return result = false;
            }
            //检查名称是否有空格
            if (Regex.IsMatch(inputStr, @"\s"))
            {
                return result = false;
            }
            // Matches strings made only of digits; a name such as "1A" is not rejected here.
            if (Regex.IsMatch(inputStr, @"^\d{1,}$"))
            {
                return result = false;
            }
            if (!IsNameAttribute.IsValid(inputStr))
            {
                return result = false;
            }
            return result;
        }

        /// <summary>
        /// 判断是否重新赋同一个变量值
        /// </summary>
        /// <param name="TagPath"></param>
        /// <returns></returns>
        public bool JudgelLinkTagFullNameExit(string TagPath)
        {
            // Returns true when some other row in the parent already has this limit.
            bool result = false;
            var parent = this.Parent as AnalogLimitDatagridViewModel;
            try
            {
                if (parent.ChildViewModels != null)
                {
                    foreach (var item in parent.ChildViewModels)
                    {
                        var temp = item as AnalogLimitViewModel;
                        // Rows are compared with object.Equals on LimitValue, and any row with the
                        // same Name as this one is skipped, so a row never matches itself.
                        if (Equals(temp.LimitValue, TagPath) && temp.Name != Name)
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// 加载判断区
        /// </summary>
        public override void LoadModel()
        {
            // Any Model that is not an AnalogCalculatorRuleItem is logged and ignored, leaving
            // every property as it was.
            AnalogCalculatorRuleItem analogCalculatorRuleItem = Model as AnalogCalculatorRuleItem;
            if (analogCalculatorRuleItem == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            // Each value goes through its property setter, so change events fire and Enable and
            // Name also run their parent logic.
            this.IsSysRule = analogCalculatorRuleItem.IsSysRule;
            this.Enable = analogCalculatorRuleItem.Enable;
            this.Name = analogCalculatorRuleItem.Name;
            this.LimitValue = analogCalculatorRuleItem.LimitValue;
            // A rule item with CalculationType.None is shown as Invalid. Because SaveModel writes
            // back the shown value, such an item is saved as Invalid.
            if (analogCalculatorRuleItem.CalculationType == ZALVIRIO.SCADA.Alarm.Rules.CalculationType.None)
            {
                this.CalculationType = (int)ZALVIRIO.SCADA.Alarm.Rules.CalculationType.Invalid;
                // The text is set explicitly because the CalculationType setter does nothing when
                // the number equals the current field, for example 0 on a new row, and would then
                // leave the text empty.
                this.CalculationTypeText = ZALVIRIO.SCADA.Alarm.Rules.CalculationType.Invalid.ToString();
            }
            else
            {
                this.CalculationType = (int)analogCalculatorRuleItem.CalculationType;
                this.CalculationTypeText = analogCalculatorRuleItem.CalculationType.ToString();
            }
            this.AlarmLevel = (int)analogCalculatorRuleItem.AlarmLevel;
            // Set explicitly for the same reason as CalculationTypeText: an unchanged AlarmLevel
            // number does not refresh its text.
            this.AlarmLevelText = analogCalculatorRuleItem.AlarmLevel.ToString();
            this.Description = analogCalculatorRuleItem.Description;
            this.AlarmContent = analogCalculatorRuleItem.AlarmContent;
        }

        /// <summary>
        /// Copies the row back into the rule item. It mirrors LoadModel field by field, except that
        /// None has already become Invalid.
        /// </summary>
        public override void SaveModel()
        {
            AnalogCalculatorRuleItem analogCalculatorRuleItem = Model as AnalogCalculatorRuleItem;
            if (analogCalculatorRuleItem == null)
            {
                Logger.Info("Model is Null");
                return;
            }

            analogCalculatorRuleItem.IsSysRule =this.IsSysRule;
            analogCalculatorRuleItem.Enable = this.Enable;
            analogCalculatorRuleItem.Name = this.Name;
            analogCalculatorRuleItem.LimitValue = this.LimitValue;
            // The integer from the dropdown is cast straight back to the enum, and the text
            // properties are not saved.
            analogCalculatorRuleItem.CalculationType = (CalculationType)CalculationType;
            analogCalculatorRuleItem.AlarmLevel = (AlarmLevel)AlarmLevel;
            analogCalculatorRuleItem.Description = Description;
            analogCalculatorRuleItem.AlarmContent = AlarmContent;
        }
    }
}
