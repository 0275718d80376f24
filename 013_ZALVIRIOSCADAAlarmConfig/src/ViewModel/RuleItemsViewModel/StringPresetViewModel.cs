/*
 * Binds one row of the string preset grid to a single StringCalculatorRuleItem. The constructor
 * loads the model's values into bindable properties, and SaveModel writes them back when the
 * parent grid saves. Column layout and editors come from the CustomDatagridCol attributes. The
 * Name setter validates input, rejects names the parent grid already has, and reports renames to
 * the parent unless FirstLoad is set. LimitValue is chosen through a variable browser command and
 * cleared through a second command.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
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
using ZALVIRIO.SCADA.Alarm.Helper;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel
{
    /// <summary>
    /// 自定义格式规则预设值Treegrid子节点绑定数据类
    /// </summary>
    public class StringPresetViewModel : BaseCustomDataGridRow
    {
        /// <summary>
        /// 第一次加载
        /// </summary>
        public bool FirstLoad = false;

        /// <summary>
        /// 是否启用
        /// </summary>
        private bool _Enable;

        /// <summary>
        /// 类型
        /// </summary>
        private string _Name;

        /// <summary>
        /// 预设值
        /// </summary>
        private object _LimitValue;

        /// <summary>
        /// 级别Text
        /// </summary>
        private string _AlarmLevelText;

        /// <summary>
        /// 级别Value
        /// </summary>
        private int _AlarmLevel;

        /// <summary>
        /// 报警内容
        /// </summary>
        private string _AlarmContent;

        /// <summary>
        /// 对应实时值的描述
        /// </summary>
        private string _Description;

        /// <summary>
        /// 名称正式表达式
        /// </summary>
        private IsNameAttribute IsNameAttribute = new IsNameAttribute();
        /// <summary>
        /// 级别
        /// </summary>
        private Dictionary<int, string> _DicAlarmLevel = new Dictionary<int, string>();

        /// <summary>
        /// 是否Model映射
        /// </summary>
        protected override bool IsModelMap { get; set; } = true;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="stringCalculatorRuleItem">模型实例</param>
        /// <param name="parent">父实例</param>
        public StringPresetViewModel(StringPresetDataGridViewModel parent, StringCalculatorRuleItem stringCalculatorRuleItem)
        {
            // Parent is set before LoadModel so that the first Name assignment can already be
            // checked against the parent grid's existing names.
            this.Parent = parent;

            // A null model is replaced by an empty item, so Model is never null after
            // construction.
            if (stringCalculatorRuleItem == null)
            {
                stringCalculatorRuleItem = new StringCalculatorRuleItem();
            }
            Model = stringCalculatorRuleItem;

            // The level choices are built from the AlarmLevel enum and serve as the combo box
            // source for the AlarmLevel column.
            DicAlarmLevel = EnumHelper.ConvertEnumToDictionary<AlarmLevel, int, string>(null);

            // Both commands are created before LoadModel, so they exist as soon as the row is
            // bound.
            ChooseLimitValueUICommand = new UICommand(ChooseLimitValue);
            DeleteLimitValueUICommand = new UICommand(DeleteLimitValue);
            LoadModel();
        }
        /// <summary>
        /// 对应实时值的报警命令状态
        /// </summary>
        public UICommand ChooseLimitValueUICommand { get; set; }
        /// <summary>
        /// 对应实时值的报警命令状态
        /// </summary>
        public UICommand DeleteLimitValueUICommand { get; set; }
        /// <summary>
        /// 是否启用
        /// </summary>
        [CustomDatagridCol(ColumnType.CheckBox, "是否启用", "Enable", MinWidth = 50)]
        public bool Enable
        {
            get
            {
                return _Enable;
            }
            set
            {
                // A property change is raised only when the value really changes; assigning the
                // same value does nothing.
                if (value != _Enable)
                {
                    _Enable = value;
                    OnPropertyChanged("Enable");
                }
            }
        }

        /// <summary>
        /// 类型
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "类型", "Name", MinWidth = 90)]
        public override string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // A rejected name is dropped silently: the old name stays and no change
                // notification is raised.
                if (value != _Name)
                {
                    if (!JudgeIfInputStrIsLegal(value))
                    {
                        return;
                    }

                    // The duplicate check runs only when the parent is a
                    // StringPresetDataGridViewModel; a row without one accepts any legal name.
                    StringPresetDataGridViewModel stringPresetDataGridViewModelParent = Parent as StringPresetDataGridViewModel;
                    if (stringPresetDataGridViewModelParent != null && stringPresetDataGridViewModelParent.CheckExistSameName(value))
                    {
                        return;
                    }
                    // The first assignment, while _Name is still null or empty, never counts as a
                    // rename. Later renames call the parent's handler with the old and new names
                    // and mark the row modified, unless FirstLoad is set.
                    if (FirstLoad == false && string.IsNullOrEmpty(_Name) == false)
                    {
                        stringPresetDataGridViewModelParent.ModifyTagNameHandler(_Name, value);
                        IsModify = true;
                    }
                    _Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// 限定值
        /// </summary>
        [CustomDatagridCol(ColumnType.Reference, "限值", "LimitValue", MinWidth = 90,ChooseButtonCommand = "ChooseLimitValueUICommand", DeleteButtonCommand = "DeleteLimitValueUICommand")]
        [Reference("限定值",false, ConvertType = typeof(AlarmRefConverter)),]
        public object LimitValue
        {
            get
            {
                return _LimitValue;
            }
            set
            {
                // The values are boxed objects, so != compares references, and an equal string in
                // a different instance still counts as a change.
                if (value != _LimitValue)
                {
                    _LimitValue = value;
                    OnPropertyChanged("LimitValue");
                }
            }
        }

        /// <summary>
        /// 级别
        /// </summary>
        public Dictionary<int, string> DicAlarmLevel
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
        /// <summary>
        /// 级别Text
        /// </summary>
        public string AlarmLevelText
        {
            get
            {
                return _AlarmLevelText;
            }
            set
            {
                if (value != _AlarmLevelText)
                {
                    _AlarmLevelText = value;
                    OnPropertyChanged("AlarmLevelText");
                }
            }
        }
        /// <summary>
        /// 级别
        /// </summary>
        [CustomDatagridCol(ColumnType.ComboBox, "级别", "AlarmLevel", MinWidth = 90, ComboBoxItemSource = "DicAlarmLevel", ComboBoxTxtDataSource = "AlarmLevelText")]
        public int AlarmLevel
        {
            get
            {
                return _AlarmLevel;
            }
            set
            {
                if (value != _AlarmLevel)
                {
                    _AlarmLevel = value;
                    // The text is kept in step with the number. For example, a level cast to
                    // AlarmLevel shows its enum member name, or the number itself when no member
                    // has that value.
                    AlarmLevelText = ((AlarmLevel)value).ToString();
                    OnPropertyChanged("AlarmLevel");
                }
            }
        }
        /// <summary>
        /// 报警内容
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "报警内容", "AlarmContent", MinWidth = 90)]
        public string AlarmContent
        {
            get
            {
                return _AlarmContent;
            }
            set
            {
                if (value != _AlarmContent)
                {
                    _AlarmContent = value;
                    OnPropertyChanged("AlarmContent");
                }
            }
        }

        /// <summary>
        /// 对应实时值的描述
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "描述", "Description", MinWidth = 90)]
        public string Description
        {
            get
            {
                return _Description;
            }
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
        /// 克隆
        /// </summary>
        /// <returns>克隆的实例</returns>
        public StringPresetViewModel Clone()
        {
            // The copy gets a fresh model and keeps the same parent. Name and LimitValue are left
            // for the caller to set.
            StringCalculatorRuleItem model = new StringCalculatorRuleItem();
            StringPresetViewModel stringPresetViewModel = new StringPresetViewModel(Parent as StringPresetDataGridViewModel, model)
            {
                Enable = this.Enable,
                AlarmLevelText = this.AlarmLevelText,
                AlarmLevel = this.AlarmLevel,
                AlarmContent = this.AlarmContent,
                Description = this.Description
            };
            return stringPresetViewModel;

        }

        /// <summary>
        /// 选择限定值
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object ChooseLimitValue(params object[] paremeters)
        {
            try
            {
                // The browser offers only global variables and IO device variables; the selected
                // reference becomes the limit value.
                string value = UICmdContainer.GetInstance().OpenBrowser(new List<ModuleType>() { ModuleType.GlobalVariable, ModuleType.IOdevice });

                // Cancelling, or picking nothing, leaves the current limit value unchanged.
                if (string.IsNullOrEmpty(value))
                {
                    return null;
                }
                LimitValue = value;
            }
            catch (Exception ex)
            {
                // Failures are logged and shown to the user rather than thrown; the command always
                // returns null.
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "关联变量出现异常");
            }

            return null;
        }

        /// <summary>
        /// 删除限定值
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object DeleteLimitValue(params object[] paremeters)
        {
            // Clears the limit value. The extra notification below is raised even when the value
            // was already null, which the setter alone would skip.
            LimitValue = null;
            OnPropertyChanged("LimitValue");
            return null;
        }

        /// <summary>
        /// 判断名字是否合法的一个函数，判断限定值的 类型 是否合法
        /// </summary>
        /// <param name="inputStr">传入的限定值结名字的字符串</param>
        /// <returns>
        /// true的时候表示合法
        /// flase的时候表示不合法
        /// </returns>
        public bool JudgeIfInputStrIsLegal(string inputStr)
        {
            bool judge = true;
            if (string.IsNullOrEmpty(inputStr))
            {
                judge = false;
                return judge;
            }

            // Any whitespace anywhere makes the name illegal.
            if (System.Text.RegularExpressions.Regex.IsMatch(inputStr, @"\s"))
            {
                judge = false;
                return judge;
            }

            // A name made only of digits, such as 123, is rejected; a name like a123 passes this
            // check.
            if (System.Text.RegularExpressions.Regex.IsMatch(inputStr, @"^\d{1,}$"))
            {
                judge = false;
                return judge;
            }

            // The final check is the shared name attribute, applied only after the checks above
            // pass.
            if (IsNameAttribute.IsValid(inputStr) == false)
            {
                judge = false;
                return judge;
            }

            return judge;
        }

        /// <summary>
        /// 加载模型数据
        /// </summary>
        public override void LoadModel()
        {
            // A model of another type, or none, is logged and leaves the properties untouched.
            StringCalculatorRuleItem stringCalculatorRuleItem = Model as StringCalculatorRuleItem;
            if (stringCalculatorRuleItem == null)
            {
                Logger.Info("Model is null");
                return;
            }
            Enable = stringCalculatorRuleItem.Enable;
            // Name goes through the validating setter, so a model name that is illegal or already
            // used by the parent leaves the row's name unchanged.
            Name = stringCalculatorRuleItem.Name;
            LimitValue = stringCalculatorRuleItem.LimitValue;
            AlarmLevel = (int)stringCalculatorRuleItem.AlarmLevel;
            // The text is set explicitly because the AlarmLevel setter updates it only on a
            // change. For example, a model level of 0 on a new row matches the default 0 and would
            // otherwise leave the text null.
            AlarmLevelText = stringCalculatorRuleItem.AlarmLevel.ToString();
            Description = stringCalculatorRuleItem.Description;
            AlarmContent = stringCalculatorRuleItem.AlarmContent;
        }

        /// <summary>
        /// 保存模型数据
        /// </summary>
        public override void SaveModel()
        {
            // Writes back into the same model instance that the parent grid adds to the rule;
            // without a usable model it only logs.
            StringCalculatorRuleItem stringCalculatorRuleItem = Model as StringCalculatorRuleItem;
            if (stringCalculatorRuleItem == null)
            {
                Logger.Info("Model is null");
                return;
            }
            // The integer level is cast back to the AlarmLevel enum when written to the model.
            stringCalculatorRuleItem.AlarmLevel = (AlarmLevel)AlarmLevel;
            stringCalculatorRuleItem.Enable = Enable;
            stringCalculatorRuleItem.Name = Name;
            stringCalculatorRuleItem.Description = Description;
            stringCalculatorRuleItem.LimitValue = LimitValue;
            stringCalculatorRuleItem.AlarmContent = AlarmContent;
        }
    }
}
