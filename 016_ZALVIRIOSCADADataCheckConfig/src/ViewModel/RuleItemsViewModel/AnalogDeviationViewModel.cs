/*
 * One editable row of a deviation grid, mirroring a DeviationRuleItem's enable flag, name, target
 * value, deviation value and description. LoadModel creates the row's four commands and copies the
 * model into the properties, and SaveModel copies the properties back. Every setter ignores
 * unchanged values and raises change notification. The Name setter also checks the text, asks the
 * parent AnalogDeviationDatagridViewModel about duplicates, and passes renames to the parent's
 * ModifyTagNameHandler. The choose and delete commands set the target or deviation value from the
 * variable browser, or clear it.
 */
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.DataCheck.Helper;
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;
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

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel
{
    public class AnalogDeviationViewModel : BaseCustomDataGridRow
    {
        protected override bool IsModelMap { get; set; } = true;
        /// <summary>
        /// 变量名称正则校验规则
        /// </summary>
        IsNameAttribute IsNameAttribute = new IsNameAttribute();

        /// <summary>
        /// Read from the model in LoadModel and written back in SaveModel. It is true until
        /// LoadModel runs.
        /// </summary>
        public bool IsSysRule { get; set; } = true;

        /// <summary>
        /// While true, a rename skips ModifyTagNameHandler and does not set IsModify.
        /// </summary>
        public bool FirstLoad = false;

        /// <summary>
        /// 构造函数
        /// </summary>
        public AnalogDeviationViewModel(AnalogDeviationDatagridViewModel parent, DeviationRuleItem deviationRuleItem)
        {
            // Parent is set before LoadModel because the Name setter, run during loading, asks the
            // parent about duplicate names. A null item is replaced by a new DeviationRuleItem.
            Parent = parent;
            if (deviationRuleItem == null)
            {
                deviationRuleItem = new DeviationRuleItem();
            }
            Model = deviationRuleItem;
            LoadModel();
        }
        /// <summary>
        /// 系统规则可编辑
        /// </summary>
        public bool IsSysRuleEdit { get; set; }

        //命令
        public UICommand ChooseLimitValueUICommand { get; set; }

        public UICommand DeleteLimitValueUICommand { get; set; }

        public UICommand ChooseDeviationValueUICommand { get; set; }

        public UICommand DeleteDeviationValueUICommand { get; set; }



        private bool _Enable = false;
        [CustomDatagridCol(ColumnType.CheckBox, "是否启用", "Enable", MinWidth = 50)]
        public bool Enable
        {
            get { return _Enable; }
            set
            {
                try
                {
                    if (value != _Enable)
                    {
                        _Enable = value;
                        OnPropertyChanged(nameof(Enable));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex);
                    return;
                }
            }
        }

       
        private string _Name;
        [CustomDatagridCol(ColumnType.TextLineEdit, "类型", "Name", IsEnableSource = "IsSysRuleEdit", MinWidth = 90)]
        public override string Name
        {
            get { return _Name; }
            set
            {
                if (value != _Name)
                {
                    // Rejected names are dropped silently with no error. LoadModel assigns the
                    // stored name through this setter, so a stored name such as "123" (all digits)
                    // leaves _Name null on a new row.
                    if (!JudgeIfInputStrIsLegal(value))
                    {
                        return;
                    }

                    var dataGridParentVM = this.Parent as AnalogDeviationDatagridViewModel;
                    if (dataGridParentVM != null && dataGridParentVM.CheckExistSameName(value))
                    {
                        return;
                    }

                    // On the first assignment _Name is still null, so loading a row never triggers
                    // a reference rename. Only later edits with FirstLoad false reach the parent.
                    if (!FirstLoad && !string.IsNullOrEmpty(_Name))
                    {
                        //修改变量引用名称
                        dataGridParentVM.ModifyTagNameHandler(_Name, value);
                        IsModify = true;
                    }

                    _Name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        private object _LimitValue;
        [CustomDatagridCol(ColumnType.TextLineChooseAndDelete, "目标值", "LimitValue", MinWidth = 90, ChooseButtonCommand = "ChooseLimitValueUICommand", DeleteButtonCommand = "DeleteLimitValueUICommand")]
        [Reference("限定值", false, ConvertType = typeof(DataCheckRefConverter))]
        public object LimitValue
        {
            get { return _LimitValue; }
            set
            {
                // The values are objects, so != compares references. A number boxed separately
                // from the stored one counts as a change even when it is equal.
                if (value != _LimitValue)
                {
                    _LimitValue = value;
                    OnPropertyChanged(nameof(LimitValue));
                }
            }
        }

        private object _DeviationValue;
        [CustomDatagridCol(ColumnType.TextLineChooseAndDelete, "偏差值", "DeviationValue", MinWidth = 90, ChooseButtonCommand = "ChooseDeviationValueUICommand", DeleteButtonCommand = "DeleteDeviationValueUICommand")]
        [Reference("偏差值", false, ConvertType = typeof(DataCheckRefConverter))]
        public object DeviationValue
        {
            get { return _DeviationValue; }
            set
            {
                if (value != _DeviationValue)
                {
                    //偏差值不允许为负数
                    if (double.TryParse(value?.ToString(), out double deviation) && deviation < 0)
                    {
                        return;
                    }
                    _DeviationValue = value;
                    OnPropertyChanged(nameof(DeviationValue));
                }
            }
        }

        private string _Description;
        [CustomDatagridCol(ColumnType.TextLineEdit, "描述", "Description", MinWidth = 90)]
        public string Description
        {
            get { return _Description; }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    OnPropertyChanged(nameof(Description));
                }
            }
        }

        /// <summary>
        /// Only Enable, DeviationValue and Description are copied. Name, LimitValue and IsSysRule
        /// come from LoadModel on a new DeviationRuleItem, and the copy keeps the same parent.
        /// </summary>
        public AnalogDeviationViewModel Clone()
        {
            var ret = new AnalogDeviationViewModel(this.Parent as AnalogDeviationDatagridViewModel, null);
            ret.Enable = this.Enable;
            ret.DeviationValue = this.DeviationValue;
            ret.Description = this.Description;
            return ret;
        }

        object ChooseLimitValue(params object[] paremeters)
        {
            try
            {
                // The browser is limited to the IO-signal and analog module types and returns a
                // tag. A null or empty result leaves LimitValue as it was.
                string strName = UICmdContainer.GetInstance().OpenBrowser(new List<ModuleType>
                {
                    ModuleType.CommonAdvance_IO信号, ModuleType.CommonBasic_模拟量
                }, null, null, ValueEnum.Tag, false);
                if (string.IsNullOrEmpty(strName))
                {
                    return null;
                }
                LimitValue = strName;
            }
            catch (System.Exception ex)
            {
                // Failures are logged and shown to the user instead of being thrown, and the
                // command always returns null.
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "关联变量出现异常");
            }

            return null;
        }
        object DeleteLimitValue(params object[] paremeters)
        {
            LimitValue = null;
            // The extra notification fires even when LimitValue was already null, because the
            // setter raises nothing for an unchanged value.
            OnPropertyChanged("LimitValue");
            return null;
        }
        object ChooseDeviationValue(params object[] paremeters)
        {
            try
            {
                var strName = UICmdContainer.GetInstance().OpenBrowser(new List<ModuleType>
                {
                    ModuleType.CommonAdvance_IO信号, ModuleType.CommonBasic_模拟量
                }, null, null, ValueEnum.Tag, false);
                if (string.IsNullOrEmpty(strName))
                {
                    return null;
                }
                // This goes through the DeviationValue setter, so a browsed name that parses as a
                // negative number is refused.
                DeviationValue = strName;
            }
            catch (System.Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "关联变量出现异常");
            }
            return null;

        }
        object DeleteDeviationValue(params object[] paremeters)
        {
            DeviationValue = null;
            // The notification is raised again for the same reason as in DeleteLimitValue.
            OnPropertyChanged("DeviationValue");
            return null;
        }
        public override void LoadModel()
        {
            // The commands are recreated on every call, which replaces any earlier bindings.
            ChooseLimitValueUICommand =
                  new UICommand(new DelegateCommand(ChooseLimitValue));
            DeleteLimitValueUICommand =
                new UICommand(new DelegateCommand(DeleteLimitValue));
            ChooseDeviationValueUICommand =
                  new UICommand(new DelegateCommand(ChooseDeviationValue));
            DeleteDeviationValueUICommand =
                new UICommand(new DelegateCommand(DeleteDeviationValue));

            var curModel = Model as DeviationRuleItem;
            if (curModel == null)
            {
                // When Model is not a DeviationRuleItem, the commands still exist but the
                // properties keep their current values.
                ZALVIRIO.SCADA.Common.Log.Logger.Info("Model is Null");
                return;
            }

            IsSysRule = curModel.IsSysRule;
            Enable = curModel.Enable;
            // Name goes through its setter, so an invalid or duplicate stored name is not taken.
            Name = curModel.Name;
            LimitValue = curModel.LimitValue;
            DeviationValue = curModel.DeviationValue;
            Description = curModel.Description;
        }

        public override void SaveModel()
        {
            var curModel = Model as DeviationRuleItem;
            if (curModel == null)
            {
                ZALVIRIO.SCADA.Common.Log.Logger.Info("Model is Null");
                return;
            }
            curModel.IsSysRule = IsSysRule;
            curModel.Enable = this.Enable;
            curModel.LimitValue = LimitValue;
            curModel.DeviationValue = DeviationValue;
            curModel.Description = Description;
            // Each value is written as the row holds it, including null.
            curModel.Name = this.Name;
        }

        /// <summary>
        /// 判断输入字符串是否为有效的变量名
        /// </summary>
        public bool JudgeIfInputStrIsLegal(string inputStr)
        {
            //是否合法校验都需先判断输入字符串是否为空字符串
            if (string.IsNullOrEmpty(inputStr))
            {
                return false;
            }

            //判断是否存在空格,存在则不合法
            if (Regex.IsMatch(inputStr, @"\s"))
            {
                return false;
            }

            //是否全为数字,是则不合法
            if (Regex.IsMatch(inputStr, @"^\d{1,}$"))
            {
                return false;
            }

            // Empty, whitespace and all-digit inputs are refused before IsNameAttribute gets the
            // final say. For example, "Tag 1" fails on the space, "123" fails as all digits, and
            // "a123" reaches IsNameAttribute.
            if (!IsNameAttribute.IsValid(inputStr))
            {
                return false;
            }

            return true;
        }



        /// <summary>
        /// 判断点是否与其他点表路径相同函数
        /// </summary>
        /// <param name="TagPath">点表路径</param>
        public bool JudgelLinkTagFullNameExit(string TagPath)
        {
            // Returns true when a different row holds a target value whose text equals TagPath.
            // Rows whose name equals this row's name, including this row, are skipped.
            bool ret = false;

            var dataGrid = this.Parent as AnalogDeviationDatagridViewModel;
            try
            {
                if (dataGrid.ChildViewModels != null)
                {
                    foreach (var child in dataGrid.ChildViewModels)
                    {
                        var childVM = child as AnalogDeviationViewModel;
                        // The row's target value is compared as text with the given path.
                        if (childVM.LimitValue?.ToString() == TagPath && childVM.Name != this.Name)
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
    }
}
