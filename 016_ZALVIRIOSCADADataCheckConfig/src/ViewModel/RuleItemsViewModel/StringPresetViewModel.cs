/*
 * Holds one row of the string preset grid and maps it to a StringCalculatorRuleItem. LoadModel
 * copies the item's Enable, Name, LimitValue and Description into properties the grid binds to,
 * and SaveModel writes them back. Name assignments are checked for legal form and for duplicates
 * through the parent grid. A rename of an already named row is reported to that grid unless
 * FirstLoad is set. LimitValue is picked through a variable browser command or cleared by a delete
 * command.
 */
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.DataCheck.Helper;
using ZALVIRIO.SCADA.VariableBrowser;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel
{
    /// <summary>
    /// 字符串预设值VIewMoedl
    /// </summary>
    public class StringPresetViewModel : BaseCustomDataGridRow
    {
        /// <summary>
        /// 第一次加目标列表
        /// </summary>
        public bool FirstLoad = false;

        /// <summary>
        /// 选择限值命令
        /// </summary>
        public UICommand ChooseLimitValueUICommand { get; set; }
        /// <summary>
        /// 删除限值命令
        /// </summary>
        public UICommand DeleteLimitValueUICommand { get; set; }

        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// Validator used as the last check in JudgeIfInputStrIsLegal.
        /// </summary>
        IsNameAttribute IsNameAttribute = new IsNameAttribute();
        /// <summary>
        /// 构造函数
        /// </summary> 
        public StringPresetViewModel(StringPresetDataGridViewModel parent, StringCalculatorRuleItem stringCalculatorRuleItem)
        {
            // Parent is set before LoadModel, so the first Name assignment is already checked
            // against the grid's existing names.
            Parent = parent;

            //参数处理
            if (stringCalculatorRuleItem == null)
            {
                stringCalculatorRuleItem = new StringCalculatorRuleItem();
            }

            Model = stringCalculatorRuleItem;
            ChooseLimitValueUICommand = new UICommand(ChooseLimitValue);
            DeleteLimitValueUICommand = new UICommand(DeleteLimitValue);
            // The commands are created before LoadModel, so they exist as soon as the row is
            // built.
            LoadModel();
        }
        /// <summary>
        /// 是否启用
        /// </summary>
        private bool _Enable;
        /// <summary>
        /// 是否启用
        /// </summary>
        [CustomDatagridCol(ColumnType.CheckBox, "是否启用", nameof(Enable), MinWidth = 50)]
        public bool Enable
        {
            get
            {
                return _Enable;
            }
            set
            {
                if (value != _Enable)
                {
                    _Enable = value;
                    this.OnPropertyChanged(nameof(this.Enable));
                }
            }
        }

        private string _Name;
        /// <summary>
        /// 名称
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "类型", nameof(Name), MinWidth = 90)]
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
                    // An illegal or duplicate name is silently ignored, and the property keeps its
                    // previous value.
                    if (!JudgeIfInputStrIsLegal(value))
                    {
                        return;
                    }
                    var temParent = Parent as StringPresetDataGridViewModel;

                    if (temParent != null && temParent.CheckExistSameName(value))
                    {
                        return;
                    }

                    // The first assignment, made while _Name is still null or empty, is not
                    // reported as a rename. Only changes to a named row reach
                    // ModifyTagNameHandler.
                    if (!FirstLoad && !string.IsNullOrEmpty(_Name))
                    {
                        temParent.ModifyTagNameHandler(_Name, value);
                        IsModify = true;
                    }

                    _Name = value;
                    OnPropertyChanged(nameof(this.Name));
                }



            }
        }


        private object _LimitValue;
        /// <summary>
        /// 限值
        /// </summary>
        [CustomDatagridCol(ColumnType.ChooseTextBox, "限值", nameof(LimitValue), MinWidth = 90, ChooseButtonCommand = "ChooseLimitValueUICommand", DeleteButtonCommand = "DeleteLimitValueUICommand")]
        [ReferenceAttribute("限定值", false, ConvertType = typeof(DataCheckRefConverter))]
        public object LimitValue
        {
            get
            {
                return _LimitValue;
            }
            set
            {
                // LimitValue is an object, so this is a reference comparison. Two equal strings
                // held in different instances still raise PropertyChanged.
                if (value != _LimitValue)
                {
                    _LimitValue = value;
                    OnPropertyChanged(nameof(this.LimitValue));
                }
            }
        }

        private string _Description;
        /// <summary>
        /// 描述
        /// </summary>
        [CustomDatagridCol(ColumnType.TextBox, "描述", nameof(Description), MinWidth = 90)]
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
                    OnPropertyChanged(nameof(this.Description));
                }
            }
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public StringPresetViewModel Clone()
        {
            // The clone gets a fresh rule item and the same parent grid. Only Enable and
            // Description are copied; callers set Name and LimitValue themselves.
            StringCalculatorRuleItem temStringCalculatorRuleItem = new StringCalculatorRuleItem();
            StringPresetViewModel temStringPresetViewModel = new StringPresetViewModel(this.Parent as StringPresetDataGridViewModel, temStringCalculatorRuleItem)
            {
                Enable = this.Enable,
                Description  = this.Description,

            };

            return temStringPresetViewModel;
        }

        private object ChooseLimitValue(params object[] paremeters)
        {
            try
            {
                // The browser offers only IOTag and Const entries.
                List<ModuleType> moduleTypes = new List<ModuleType>();
                moduleTypes.Add(ModuleType.IOTag);
                moduleTypes.Add(ModuleType.Const);
                string temstrTags = UICmdContainer.GetInstance().OpenBrowser(moduleTypes, null, null, ValueEnum.Except, false);
                // A null or empty result, as when the browser is cancelled, leaves LimitValue
                // unchanged.
                if (string.IsNullOrEmpty(temstrTags))
                {
                    return null;
                }
                LimitValue = temstrTags;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                // Errors are logged and shown to the user, and the command still returns null.
                ScadaWorkbenchManager.ShowException(ex, "关联变量出现异常");
            }
            return null;
        }

        private object DeleteLimitValue(params object[] paremeters)
        {
            LimitValue = null;
            // The explicit notification fires even when LimitValue was already null, a case in
            // which the setter raises nothing.
            OnPropertyChanged(nameof(this.LimitValue));
            return null;
        }

        /// <summary>
        /// 判断输入的表达式是不是合法输入
        /// </summary>
        /// <returns></returns>
        public bool JudgeIfInputStrIsLegal(string inputStr)
        {

            // Checks run in order and stop at the first failure: "" fails, "a b" fails on
            // whitespace, and "123" fails as all digits. "a1" passes these and goes on to
            // IsNameAttribute.
            bool temBool = true;
            //不能为空
            if (string.IsNullOrEmpty(inputStr))
            {
                return temBool = false;
            }

            //不能包含空格
            if (Regex.IsMatch(inputStr, @"\s"))
            {
                return temBool = false;
            }
            //不能所有都是数字
            if (Regex.IsMatch(inputStr, @"^\d{1,}$"))
            {
                return temBool = false;
            }
            //须通过名称校验
            if (!IsNameAttribute.IsValid(inputStr))
            {
                return temBool = false;
            }

            return temBool;
        }

        public override void LoadModel()
        {


            var conditionRule = Model as StringCalculatorRuleItem;
            if (conditionRule == null)
            {
                Logger.Info("Model is null");
                return;
            }

            this.Enable = conditionRule.Enable;
            // The stored name goes through the Name setter's checks. An illegal or duplicate
            // stored name leaves the row name unchanged.
            this.Name = conditionRule.Name;
            this.LimitValue = conditionRule.LimitValue;
            this.Description = conditionRule.Description;
        }

        public override void SaveModel()
        {
            // Writes all four row fields back into the item. The grid's SaveModel calls this
            // before appending the item to the rule.
            var conditionRule = Model as StringCalculatorRuleItem;
            if (conditionRule == null)
            {
                Logger.Info("Model is null");
                return;
            }

            conditionRule.Enable = this.Enable;
            conditionRule.Name = this.Name;
            conditionRule.Description = this.Description;
            conditionRule.LimitValue = this.LimitValue;

        }
    }
}
