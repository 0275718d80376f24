/*
 * Backs one editable data-grid row that mirrors an AnalogCalculatorRuleItem. LoadModel copies the
 * item's fields into bindable properties, and SaveModel writes them back, always setting
 * CalculationType to Equal. The Name setter enforces the naming rules and asks the parent grid
 * view model to reject duplicates and to propagate renames. LimitValue is filled from a variable
 * browser or cleared by two commands that the column attribute binds by property name.
 * JudgelLinkTagFullNameExit checks the parent's rows for another row bound to the same limit
 * value.
 */
using ZALVIRIO.SCADA.Alarm.Helper;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.VariableBrowser;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel
{
    public class AnalogConditionViewModel : BaseCustomDataGridRow
    {
        #region Member
        private IsNameAttribute IsNameAttribute = new IsNameAttribute();
        protected override bool IsModelMap { get; set; } = true;
        /// <summary>
        /// When true, a Name change skips the parent rename callback and does not set IsModify.
        /// </summary>
        public bool FirstLoad = false;

        /// <summary>
        /// The LimitValue column attribute refers to these two commands by their property-name
        /// strings, so renaming either property breaks that binding.
        /// </summary>
        public UICommon.Interfaces.UICommand ChooseLimitValueUICommand { get; set; }
        public UICommon.Interfaces.UICommand DeleteLimitValueUICommand { get; set; }

        [CustomDatagridCol(ColumnType.CheckBox, "是否启用", "Enable", MinWidth = 50)]
        public bool Enable
        {
            get { return _Enable; }
            set
            {
                if (value != _Enable)
                {
                    _Enable = value;
                    OnPropertyChanged("Enable");
                }
            }
        }

        [CustomDatagridCol(ColumnType.TextBox, "类型", "Name", MinWidth = 90)]
        public override string Name
        {
            get { return _Name; }
            set
            {
                if (value != _Name)
                {
                    // A rejected name is dropped silently: the setter returns without raising a
                    // change, so the old name stays in place.
                    if (!JudgeIfInputStrIsLegal(value))
                    {
                        return;
                    }

                    var parent = this.Parent as AnalogConditionDataGridViewModel;
                    if (parent != null)
                    {
                        // The parent sees this row's old name too, so the duplicate check runs
                        // before _Name is overwritten.
                        var isExist = parent.CheckExistSameName(value);
                        if (isExist)
                        {
                            return;
                        }
                    }
                   
                    // Only a real rename reaches the parent handler. During LoadModel, _Name is
                    // still null, so the first assignment skips it. For example, changing "HiHi"
                    // to "High" passes both names to ModifyTagNameHandler and marks the row
                    // modified.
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

        [CustomDatagridCol(ColumnType.ReferenceComboBox, "限值", "LimitValue", MinWidth = 90, ChooseButtonCommand = "ChooseLimitValueUICommand", DeleteButtonCommand= "DeleteLimitValueUICommand")]
        [ReferenceAttribute("限定值", false, ConvertType = typeof(AlarmRefConverter))]
        public object LimitValue
        {
            get
            {
                return _LimitValue;
            }
            set
            {
                // On object, != compares references, so assigning an equal string from another
                // instance still stores it and raises a change.
                if (value != _LimitValue)
                {
                    _LimitValue = value;
                    OnPropertyChanged("LimitValue");
                }
            }
        }

        public System.Collections.Generic.Dictionary<int, string> DicAlarmLevel
        {
            get
            {
                return _DicAlarmLevel;
            }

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
        public Int32 AlarmLevel
        {
            get { return _AlarmLevel; }
            set
            {
                if (value != _AlarmLevel)
                {
                    _AlarmLevel = value;
                    // The level text follows the enum member name, so 2 becomes that member's
                    // name. A value with no defined member becomes its number as text.
                    AlarmLevelText = ((Alarm.Interface.AlarmLevel)value).ToString();
                    OnPropertyChanged("AlarmLevel");
                }
            }
        }

        [CustomDatagridCol(ColumnType.TextBox, "报警内容", "AlarmContent", MinWidth = 80)]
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

        [CustomDatagridCol(ColumnType.TextBox, "描述", "Description", MinWidth = 80)]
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
        private Dictionary<int, string> _DicAlarmLevel = new Dictionary<int, string>();
        private bool _Enable;
        private string _Name;
        private object _LimitValue;
        private string _AlarmLevelText;
        private Int32 _AlarmLevel;
        private string _AlarmContent;
        private string _Description;
        #endregion
        /// <summary>
        /// Model must be set before LoadModel runs, because LoadModel reads every property from it.
        /// A null rule item is replaced with a fresh default so the row always has a model.
        /// </summary>
        public AnalogConditionViewModel(AnalogConditionDataGridViewModel parent, AnalogCalculatorRuleItem analogConditionRule)
        {
            this.Parent = parent;
            if (analogConditionRule == null)
            {
                analogConditionRule = new AnalogCalculatorRuleItem();
            }
            Model = analogConditionRule;

            DicAlarmLevel = EnumHelper.ConvertEnumToDictionary<Alarm.Interface.AlarmLevel, Int32, string>();
            ChooseLimitValueUICommand = new UICommon.Interfaces.UICommand(ChooseLimitValue);
            DeleteLimitValueUICommand = new UICommon.Interfaces.UICommand(DeleteLimitValue);

            LoadModel();
        }
        /// <summary>
        /// The copy gets a new rule item and takes Enable, level, content and description, but not
        /// Name or LimitValue. The initializer runs after the constructor's LoadModel, so these
        /// copied values overwrite the new item's defaults.
        /// </summary>
        public AnalogConditionViewModel Clone()
        {
            AnalogCalculatorRuleItem analogConditionRule = new AnalogCalculatorRuleItem();
            return new AnalogConditionViewModel(this.Parent as AnalogConditionDataGridViewModel, analogConditionRule)
            {
                Enable = Enable,
                AlarmLevelText = AlarmLevelText,
                AlarmLevel = AlarmLevel,
                AlarmContent = AlarmContent,
                Description = Description
            };
        }
        #region Command
        private object ChooseLimitValue(params object[] paremeters)
        {
            try
            {
                List<ModuleType> moduleType = new List<ModuleType>
                {

                    ModuleType.Tag,
                    ModuleType.VariableFolder,
                };
                // The browser is limited to tags and variable folders. An empty result means the
                // dialog was closed without a choice, and the current limit is kept.
                var path = UICmdContainer.GetInstance().OpenBrowser(moduleType, null, null);
                if (string.IsNullOrEmpty(path)) //点击了x
                    return null;
                LimitValue = path;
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
            // The explicit notification still fires when LimitValue was already null, because the
            // setter only raises on change.
            LimitValue = null;
            OnPropertyChanged("LimitValue");
            return null;
        }
        #endregion

        /// <summary>
        /// 判断用户输入变量名是否合法
        /// </summary>
        /// <param name="inputStr"></param>
        /// <returns></returns>
        public bool JudgeIfInputStrIsLegal(string inputStr)
        {
            bool ret = true;

            // The checks run in order, and the first failure returns false: empty, any whitespace,
            // all digits, then the name-format attribute. For example, "a b" fails the second
            // check and "123" fails the third.
            if (string.IsNullOrEmpty(inputStr))
            {
                return ret = false;//提示名字不能为空

            }

            if (Regex.IsMatch(inputStr, @"\s"))
            {
                return ret = false;//提示名字中不能有空格

            }

            // This rejects only names made entirely of digits. "1a" passes here and is left to
            // IsNameAttribute.
            if (Regex.IsMatch(inputStr, @"^\d{1,}$"))
            {
                return ret = false;//提示名字不能全为数字

            }

            if (!IsNameAttribute.IsValid(inputStr))
            {
                return ret = false;//您输入的类名不符合规范，名字中应由字母、数字、下划线组成，且不能以数字开头
            }

            return ret;
        }

        public bool JudgelLinkTagFullNameExit(string TagPath)
        {
            bool ret = false;
            // It returns true when a different row, identified by a different Name, holds the same
            // LimitValue. This row is skipped because its name equals its own. Two rows with null
            // limits also count as a match.
            var parent = this.Parent as AnalogConditionDataGridViewModel;
            try
            {
                if (parent.ChildViewModels != null)
                {
                    foreach (var child in parent.ChildViewModels)
                    {
                        AnalogConditionViewModel item = child as AnalogConditionViewModel;
                        // The comparison uses value equality on LimitValue, so two equal
                        // strings held in different instances match.
                        if (object.Equals(item.LimitValue, LimitValue) && item.Name != Name)
                        {
                            ret = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return ret;
        }
        /// <summary>
        /// Values go through the property setters. If the stored name fails validation, the row's
        /// name stays unset and no error is raised.
        /// </summary>
        public override void LoadModel()
        {
            var model = Model as AnalogCalculatorRuleItem;
            Enable = model.Enable;
            Name = model.Name;
            LimitValue = model.LimitValue;
            AlarmLevel = (Int32)model.AlarmLevel;
            AlarmLevelText = model.AlarmLevel.ToString();
            AlarmContent = model.AlarmContent;
            Description = model.Description;
        }
        public override void SaveModel()
        {
            // Every editable field is written back. CalculationType has no column and is forced to
            // Equal on each save, replacing whatever the item held.
            var model = Model as AnalogCalculatorRuleItem;
            model.AlarmLevel = (Alarm.Interface.AlarmLevel)(AlarmLevel);
            model.Enable = Enable;

            model.Name = Name;
            model.Description = Description;
            model.LimitValue = LimitValue;

            //目前部分默认值
            model.CalculationType = CalculationType.Equal;
            model.AlarmContent = AlarmContent;
        }
    }
}
