/*
 * Presents one data check item as an editable grid row and moves its fields between the row and
 * its DataCheckItem model. The constructor puts a new DataCheckItem in place of a null one, wires
 * the choose and delete commands, and calls LoadModel. LoadModel copies name, rule template and
 * description in under the FirstLoad flag and then clears IsModify; SaveModel copies the same
 * three back. Assigning RuleTemplate rebuilds the AlarmRulesStr summary through a
 * DataCheckTemplateViewModel. Renames are checked for validity and against the parent grid, and a
 * row that already had a name reports the old and new names to the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.DataCheck;
using ZALVIRIO.SCADA.DataCheck.Interface;
using ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;


namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel
{
    public class DataCheckItemViewModel : BaseCustomDataGridRow, ICloneable
    {
        /// <summary>
        /// True only while LoadModel copies model values in; during that time the Name setter skips
        /// the duplicate check and the rename notification, and AlarmTemplateName takes its marking
        /// branch.
        /// </summary>
        public bool FirstLoad { get; set; }
        /// <summary>
        /// Backing field for RuleTemplate; writing it directly, as DeleteAlarmRule does, skips the
        /// summary rebuild that the property setter performs.
        /// </summary>
        RuleTemplate _RuleTemplate = null;

        public RuleTemplate RuleTemplate
        {
            get { return _RuleTemplate; }
            // Every assignment rebuilds AlarmRulesStr, even one of the same or a null template,
            // and that setter marks the row modified whenever the text changes.
            set { _RuleTemplate = value; AlarmRulesStr = GetRuleDisplay(); }
        }


        /// <summary>
        /// Reset to empty each time SaveModel runs.
        /// </summary>
        public string CacheTemplateName { get; set; } = string.Empty;

        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// Used as the name of the template created when a row without one first opens the rule
        /// dialog.
        /// </summary>
        private readonly string TemplateName = "Template";




        public DataCheckItemViewModel(DataCheckDatagridViewModel parent, DataCheckItem alarmItem)
        {
            Parent = parent;
            // A null item is replaced, so Model is set before LoadModel runs and LoadModel's null
            // check does not trip for it.
            if (alarmItem == null)
            {
                alarmItem = new DataCheckItem();
            }
            Model = alarmItem;
            ChooseAlarmRuleUICommand = new UICommand(ChooseAlarmRule);
            DeleteAlarmRuleUICommand = new UICommand(DeleteAlarmRule);
            LoadModel();
        }

        public UICommand ChooseAlarmRuleUICommand { get; set; }
        public UICommand DeleteAlarmRuleUICommand { get; set; }

        [CustomDatagridCol(ColType = ColumnType.TextEditable, ColHeader = "名称", FieldPath = "Name", Order = 0, MinWidth = 100)]
        public override string Name
        {
            get => base.Name;
            set
            {
                // Checks run in order: an unchanged value, an invalid name per
                // NameValidationHelper, then, outside loading, a duplicate in the parent grid; any
                // failure keeps the old name and raises no notification.
                if (value == base.Name) return;
                if (!NameValidationHelper.IsValidName(value)) return;

                DataCheckDatagridViewModel parent = Parent as DataCheckDatagridViewModel;
                if (FirstLoad == false && parent != null && parent.CheckExistSameName(value)) return;
                //若标签名修改则需要重新映射其老标签路径的标签别名
                if (FirstLoad == false && string.IsNullOrEmpty(base.Name) == false)
                {
                    // Only a rename of a row that already had a name, outside loading, reports
                    // both names to the parent and marks the row modified; giving an unnamed row
                    // its first name does neither.
                    parent?.ModifyTagNameHandler(base.Name, value);
                    IsModify = true;
                }
                base.Name = value;
                OnPropertyChanged("Name");
            }
        }
        [CustomDatagridCol(ColType = ColumnType.TagEditable, ColHeader = "数据类型", FieldPath = "DataChcekTypeName", MinWidth = 90, Order = 3, ComboBoxItemSource = "DataCheckTypeDic", ComboBoxTxtDataSource = "DataChcekTypeName")]
        public string DataChcekTypeName
        {
            get { return _dataCheckType; }
            set
            {
                // ChooseAlarmRule parses this value as a DataCheckType name, so it must match an
                // enum member name.
                if (_dataCheckType != value)
                {
                    _dataCheckType = value;
                    OnPropertyChanged("DataChcekTypeName");
                }
            }
        }
        string _dataCheckType;

        /// <summary>
        /// Filled by LoadModel from DataCheckType through EnumHelper and used as the item source of
        /// the type column's combo box.
        /// </summary>
        Dictionary<string, string> _dataCheckTypeDic;

        public Dictionary<string, string> DataCheckTypeDic
        {
            get
            {
                return _dataCheckTypeDic;
            }
            set
            {

                if (_dataCheckTypeDic != value)
                {
                    _dataCheckTypeDic = value;
                }
            }
        }

        string _alarmTemplateName;

        public string AlarmTemplateName
        {
            get { return _alarmTemplateName; }
            set
            {
                // A new non-null value outside loading is stored and announced without marking the
                // row; a null value, or any new value during loading, is stored and marks it
                // modified. An unchanged value only re-raises both notifications.
                if (value != _alarmTemplateName)
                {
                    if (value != null && FirstLoad == false)
                    {
                        _alarmTemplateName = value;
                        OnPropertyChanged("AlarmTemplateName");

                        OnPropertyChanged("AlarmRulesStr");
                        return;
                    }
                    else
                    {
                        _alarmTemplateName = value;
                        IsModify = true;
                    }
                }
                OnPropertyChanged("AlarmTemplateName");
                OnPropertyChanged("AlarmRulesStr");
            }
        }
        public int MyProperty { get; set; }

        string _AlarmRulesStr;
        [CustomDatagridCol(ColType = ColumnType.TextChooseButton, ColHeader = "数据校验规则", FieldPath = "AlarmRulesStr", MinWidth = 200, MaxWidth = 400, ChooseButtonCommand = "ChooseAlarmRuleUICommand", Order = 4, DeleteButtonCommand = "DeleteAlarmRuleUICommand", DataGridColTextDialogEditable = false, ToolTipSource = "AlarmRulesStr")]
        public string AlarmRulesStr
        {
            get { return _AlarmRulesStr; }
            set
            {
                // Only a real change marks the row modified; LoadModel clears the flag afterwards
                // for changes made while it copies values in.
                if (_AlarmRulesStr != value)
                {
                    _AlarmRulesStr = value;
                    OnPropertyChanged("AlarmRulesStr");
                    IsModify = true;
                }
            }
        }

        string _Description;
        [CustomDatagridCol(ColType = ColumnType.TextEditable, ColHeader = "描述", FieldPath = "Description", Order = 5, MinWidth = 150)]
        public string Description
        {
            get { return _Description; }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    OnPropertyChanged("Description");
                    IsModify = true;
                }
            }
        }

        private int GetTagType(string tagPath)
        {
            // A blank path yields 4 without querying any module.
            if (string.IsNullOrWhiteSpace(tagPath))
                return 4;

            return CheckTagPath(tagPath);
        }

        private int CheckTagPath(string tagPath)
        {
            int tagType = int.MinValue;

            // The RTDB module is asked first and the HDB module only if that lookup fails;
            // int.MinValue is returned when both fail.
            bool checkRtResult = UICmdContainer.GetInstance().GetUICmd(ModuleType.RTDB).GetTagType(tagPath, out tagType);
            if (checkRtResult)
            {
                return tagType;
            }

            bool checkHisResult = UICmdContainer.GetInstance().GetUICmd(ModuleType.HDB).GetTagType(tagPath, out tagType);
            if (checkHisResult)
            {
                return tagType;
            }

            return int.MinValue;
        }

        public object ChooseAlarmRule(params object[] parameters)
        {
            try
            {
                // Enum.Parse throws for a null or unknown type name; the catch below logs it and
                // shows the error, so no dialog opens.
                DataCheckType dataCheckType = (DataCheckType)Enum.Parse(typeof(DataCheckType), _dataCheckType);
                DataCheckTemplateViewModel vm;
                if (RuleTemplate != null)
                {
                    vm = new DataCheckTemplateViewModel(RuleTemplate);
                }
                else
                {
                    // With no template yet, a new one is assigned before the dialog opens, so it
                    // stays on the row whatever the dialog returns; the view model is then
                    // replaced by CreateNewInstance for the parsed type.
                    RuleTemplate ruleTemplate = new RuleTemplate() { Name = TemplateName, Parent = Model as DataCheckItem };
                    RuleTemplate = ruleTemplate;
                    vm = new DataCheckTemplateViewModel(this.RuleTemplate);
                    vm = vm.CreateNewInstance(TemplateName, this.RuleTemplate, dataCheckType);
                }
                bool? result = vm.ShowRuleConfigView();
                if (result == true) //点击确认后保存数据
                {
                    vm.SaveModel();
                    // Reassigning through the property rebuilds AlarmRulesStr from the saved
                    // template; on cancel the template is left as it was.
                    RuleTemplate = vm.Model as RuleTemplate;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "选择数据校验规则出现异常");
            }
            return null;
        }

        public object DeleteAlarmRule(params object[] parameters)
        {
            if (ScadaWorkbenchManager.AskQuestion("确实删除数据校验规则？", "提示"))
            {
                // Confirming clears the template and the summary and marks the row modified.
                _RuleTemplate = null;
                // The field was cleared directly, which bypasses the RuleTemplate setter and
                // GetRuleDisplay, so the summary has to be emptied here.
                AlarmRulesStr = string.Empty;
                IsModify = true;
                return null;
            }
            return null;
        }

        public object Clone()
        {
            // MemberwiseClone makes a shallow copy: the clone shares Model, Parent, the rule
            // template and the command objects, whose delegates are bound to this instance's
            // methods.
            return MemberwiseClone();
        }

        BaseAlarmConditionConfigViewModel _baseAlarmConditionConfigViewModel;

        [ReferenceAttribute(DisplayName = "数据校验条件配置")]
        public BaseAlarmConditionConfigViewModel BaseAlarmConditionConfigViewModel
        {
            get
            {
                return _baseAlarmConditionConfigViewModel;
            }

            set
            {
                // A newly set view model gets this row as its Parent; null is stored without that
                // step.
                if (_baseAlarmConditionConfigViewModel != value)
                {
                    _baseAlarmConditionConfigViewModel = value;
                    if (_baseAlarmConditionConfigViewModel != null)
                    {
                        _baseAlarmConditionConfigViewModel.Parent = this;
                    }
                    OnPropertyChanged("BaseAlarmConditionConfigViewModel");

                }

            }
        }




        public override void LoadModel()
        {
            DataCheckItem dataCheckItem = Model as DataCheckItem;
            if (dataCheckItem == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            // The flag is cleared below even if a copy throws, because the catch only logs.
            FirstLoad = true;

            Dictionary<string, string> datachecktypelist = EnumHelper.ConvertEnumToDictionary<DataCheckType, string, string>();
            DataCheckTypeDic = datachecktypelist;
            // The type defaults to the first dictionary key only when none is chosen, so a reload
            // keeps the current choice.
            if (string.IsNullOrEmpty(DataChcekTypeName))
                DataChcekTypeName = datachecktypelist.Keys.FirstOrDefault();//默认第一个
            try
            {
                Name = dataCheckItem.Name;
                RuleTemplate = dataCheckItem.RuleTemplate;

                Description = dataCheckItem.Description;
            }
            catch (Exception ax)
            {
                Logger.Exception(ax);
            }
            FirstLoad = false;
            // Cleared last because the setters above mark the row modified as they copy values in.
            IsModify = false;
        }

        public override void SaveModel()
        {
            DataCheckItem dataCheckItem = Model as DataCheckItem;
            if (dataCheckItem == null)
            {
                Logger.Info("Model is Null");
                return;
            }

            try
            {
                dataCheckItem.Name = Name;
                dataCheckItem.RuleTemplate = RuleTemplate;

                dataCheckItem.Description = Description;
                CacheTemplateName = string.Empty;//重置缓存
            }
            catch (Exception ax)
            {
                Logger.Exception(ax);
            }
        }

        private string GetRuleDisplay()
        {
            // The summary text is read from a DataCheckTemplateViewModel built over the current
            // template, which may be null, for example after loading an item that has no template.
            DataCheckTemplateViewModel rt = new DataCheckTemplateViewModel(this.RuleTemplate);

            return rt?.AlarmRulesStr;
        }

    }
}
