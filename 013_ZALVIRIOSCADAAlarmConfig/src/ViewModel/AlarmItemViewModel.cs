/*
 * Backs one editable row of an alarm configuration grid, mapping an AlarmItem model to grid
 * columns for name, linked tag, child tags, condition, template and description. LoadModel copies
 * the model into the properties with FirstLoad set, so the setters skip their checks, and then
 * clears IsModify; SaveModel writes the properties back. Once loading ends, setters check tag
 * types against the shared template list and ask the parent grid about duplicate names and linked
 * tags. The Choose and Delete methods run behind the UI commands and change the row only through
 * these same property setters.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Alarm.Conditions;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;
using ValueEnum = ZALVIRIO.SCADA.VariableBrowser.ValueEnum;
using ZALVIRIO.SCADA.Common.Object;
using System.Linq;
using ZALVIRIO.SCADA.UICommon.WindowManage;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    public class AlarmItemViewModel : BaseCustomDataGridRow, ICloneable
    {
        public TemplatesDataGridViewModel TemplatesDataGridViewModel;

        public bool FirstLoad { get; set; }

        /// <summary>
        /// Holds the condition model that is being edited. The setter marks the row modified and
        /// raises a change even when the same instance is assigned again.
        /// </summary>
        private BaseAlarmConditionConfig _baseAlarmCondition;
        public BaseAlarmConditionConfig BaseAlarmCondition { get { return _baseAlarmCondition; } set { _baseAlarmCondition=value; IsModify =true;OnPropertyChanged(()=>BaseAlarmCondition);}}

        public string CacheTemplateName { get; set; } = string.Empty;
        protected override bool IsModelMap { get; set; } = true;

    private string _tagChildren=string.Empty;

    /// <summary>
    /// Rebuilt on every read of DicAlarmTemplateName, so whatever is stored here only lasts until
    /// the next read.
    /// </summary>
    private Dictionary<string, string> _dicAlarmTemplateName = new Dictionary<string, string>();

        public AlarmItemViewModel(AlarmDatagridViewModel parent, AlarmItem alarmItem)
        {
            // Parent and Model must be set before LoadModel runs, because the Name setter asks
            // Parent about duplicates and LoadModel reads Model. A null item is replaced with an
            // empty AlarmItem.
            Parent = parent;
            if (alarmItem == null)
            {
                alarmItem = new AlarmItem();
            }

            Model = alarmItem;

            TemplatesDataGridViewModel = TemplatesDataGridViewModel.GetInstance();

            ChooseAlarmRuleUICommand = new UICommand(ChooseAlarmRule );
            DeleteAlarmRuleUICommand = new UICommand(DeleteAlarmRule);

            ChooseAlarmTagUICommand = new UICommand(ChooseAlarmTag );
            DeleteAlarmTagUICommand = new UICommand(DeleteAlarmTag);

            ChooseAlarmChildrenTagUICommand=new UICommand(ChooseAlarmChildrenTag);
            DeleteAlarmChildrenTagUICommand =new UICommand(DeleteAlarmChildrenTag);

            AlarmConditionUICommand = new UICommand(ChooseAlarmCondition);
            DeleteAlarmConditionUICommand = new UICommand(DeleteAlarmCondition);

            // Runs last, after the template list and all commands exist, since the setters it
            // drives use TemplatesDataGridViewModel.
            LoadModel();
        }

        private object DeleteAlarmCondition(params object[] paremeters)
        {
            // Clears both the display label and the condition view model, so SaveModel will later
            // write a no-condition config.
            AlarmCondition = string.Empty;
            BaseAlarmConditionConfigViewModel = null;

            return null;
        }

        private object ChooseAlarmCondition(params object[] paremeters)
        {
            var alarmConditionsViewModel = new AlarmConditionsViewModel(BaseAlarmConditionConfigViewModel);
            var alarmConditionsView = new View.AlarmConditions(alarmConditionsViewModel);
            ScadaWorkbenchManager.ShowWindow(alarmConditionsView.CreateWindowSetting("报警条件"));
            // IsSave is read once ShowWindow returns. Only a saved dialog replaces the condition
            // view model and marks the row modified.
            if (alarmConditionsView.IsSave)
            {
                BaseAlarmConditionConfigViewModel = alarmConditionsViewModel.BaseAlarmConditionConfigViewModel;
                IsModify = true;
            }

            // The label is rebuilt even when the dialog is cancelled: null gives "无条件",
            // ConditionExpr gives "条件表达式", and any other type gives "表达式触发".
            AlarmCondition = BaseAlarmConditionConfigViewModel == null ? "无条件" : (BaseAlarmConditionConfigViewModel?.ConditionType == ConditionType.ConditionExpr ? "条件表达式" : "表达式触发");

            alarmConditionsView.Close();

            return null;
        }

       public UICommand ChooseAlarmRuleUICommand { get; set; }

        public UICommand DeleteAlarmRuleUICommand { get; set; }
        
        public UICommand ChooseAlarmTagUICommand { get; set; }

        public UICommand DeleteAlarmTagUICommand { get; set; }
        
        public UICommand ChooseAlarmChildrenTagUICommand { get; set; }
        
        public UICommand DeleteAlarmChildrenTagUICommand { get; set; }
        
        public UICommand AlarmConditionUICommand { get; set; }
        
        public UICommand DeleteAlarmConditionUICommand { get; set; }

        [CustomDatagridCol(ColumnType.TxtOrLabel, "名称", "Name", Order = 0, MinWidth = 100d)]
        public override string Name
        {
            get
            {
                return base.Name;
            }

            set
            {
                // An unchanged or invalid name is dropped without raising a change notification.
                if (value == base.Name) return;
                if (!NameValidationHelper.IsValidName(value)) return;
                var viewModel = Parent as AlarmDatagridViewModel;
                // The duplicate check is skipped while loading, so names already stored in the
                // model are accepted as they are.
                if (!FirstLoad && viewModel!=null)
                {
                    if (viewModel.CheckExistSameName(value))
                        return;
                }
                // The parent is told about a rename only when a real old name exists, so giving a
                // new row its first name does not count as a rename.
                if (!FirstLoad && !string.IsNullOrEmpty(base.Name))
                {
                    viewModel?.ModifyTagNameHandler(base.Name, value);
                    IsModify = true;
                }
                base.Name = value;
                OnPropertyChanged(() =>Name);
            }
        }

        [CustomDatagridCol(ColumnType.TxtButton, "关联变量", "TagPath", Order = 1, ChooseButtonCommand = "ChooseAlarmTagUICommand", DeleteButtonCommand = "DeleteAlarmTagUICommand", MinWidth = 200d)]
        [Reference("关联变量")]
        public string TagPath
        {
            get
            {
                return _tagPath;
            }
            set
            {
                if (value == _tagPath) return;
                // While loading, the stored path is accepted without looking up its tag type.
                if (FirstLoad)
                {
                    _tagPath = value;
                    IsModify = true;
                    OnPropertyChanged(() =>TagPath);
                    return;
                }
                int tagType = GetTagType(value);
                // int.MinValue means neither tag module recognised the path, so the assignment is
                // refused. A blank path gives 4 and is accepted.
                if (tagType == int.MinValue) return;
                _tagPath = value;
                IsModify = true;
                OnPropertyChanged(() => TagPath);
                //清除原有关联的模板
                if (tagType != (int) TemplatesDataGridViewModel.GetAlarmType(AlarmTemplateName))
                {
                    // Unlinks the template when its alarm type no longer matches the new tag's
                    // type code, which keeps the pair consistent.
                    AlarmTemplateName = null;
                }
            }
        }

        [CustomDatagridCol(ColumnType.TxtButton, "子变量", "TagChildren", Order = 2, ChooseButtonCommand = "ChooseAlarmChildrenTagUICommand", DeleteButtonCommand = "DeleteAlarmChildrenTagUICommand", MinWidth = 200d)]
        public string TagChildren
        {
            get
            {
                return _tagChildren;
            }
            set
            {
                if (_tagChildren==value) return;
                _tagChildren = value;
                IsModify = true;
                OnPropertyChanged(() =>TagChildren);
            }
        }

        public Dictionary<string, string> DicAlarmTemplateName
        {
            get
            {
                // Type code 0 keeps BIT templates, 1 keeps INT and 2 keeps REAL. For example, an
                // INT tag only offers templates whose stored type string is "INT". Each template
                // name is used as both key and value, so the combo box shows and stores the name
                // itself.
                var tagType = GetTagType(TagPath);
                var tempTemplatesDic = TemplatesDataGridViewModel.GetTemplateNames();
                switch (tagType)
                {
                    //BIT
                    case 0:
                        _dicAlarmTemplateName = tempTemplatesDic.Where(m => m.Value == AlarmType.BIT.ToString())
                            .ToDictionary(kv => kv.Key, kv => kv.Key);
                        break;
                    case 1:
                        _dicAlarmTemplateName = tempTemplatesDic.Where(m => m.Value == AlarmType.INT.ToString())
                            .ToDictionary(kv => kv.Key, kv => kv.Key);
                        break;
                    case 2:
                        _dicAlarmTemplateName = tempTemplatesDic.Where(m => m.Value == AlarmType.REAL.ToString())
                            .ToDictionary(kv => kv.Key, kv => kv.Key);
                        break;
                    // Blank paths (4), unknown tags (int.MinValue) and any other code offer every
                    // template.
                    default:
                        _dicAlarmTemplateName = tempTemplatesDic.ToDictionary(kv => kv.Key, kv => kv.Key);
                        break;

                }
                return _dicAlarmTemplateName;
            }
            set
            {
                if (_dicAlarmTemplateName != value)
                {
                    _dicAlarmTemplateName = value;
                    OnPropertyChanged(() => DicAlarmTemplateName);
                }
            }
        }

        [CustomDatagridCol(ColumnType.TxtButton, "报警条件", "AlarmCondition", MinWidth = 90d, Order = 3, ChooseButtonCommand = "AlarmConditionUICommand", DeleteButtonCommand = "DeleteAlarmConditionUICommand")]
        public string AlarmCondition
        {
            get { return _alarmCondition; }
            set
            {
                // A change is raised even when the value is unchanged, so bound cells refresh
                // after the condition dialog closes.
                if (value != _alarmCondition)
                {
                    _alarmCondition = value;
                    IsModify = true;
                }
                OnPropertyChanged(() => AlarmCondition);
            }
        }

        [CustomDatagridCol(ColumnType.ComboBoxWithDic, "关联模板", "AlarmTemplateName", MinWidth = 90d, Order = 4, ComboBoxItemSource = nameof(DicAlarmTemplateName), ComboBoxTxtDataSource = nameof(AlarmTemplateName))]
        [Reference("关联模板", ConvertType = typeof(AlarmTemplateRefConverter))]
        public string AlarmTemplateName
        {
            get
            {
                return _alarmTemplateName;
            }
            set
            {
                if (value != _alarmTemplateName)
                {
                    // Compatibility is only checked after loading and for non-null names, so
                    // clearing the template always succeeds.
                    if (value != null&&!FirstLoad)
                    {
                        int tagType = GetTagType(TagPath);
                        // Only tag codes 0 to 3 are enforced. A blank path (4) or an unrecognised
                        // one accepts any template. On a mismatch the link is cleared instead of
                        // keeping the old value.
                        if (tagType != (int) TemplatesDataGridViewModel.GetAlarmType(value)&&tagType>=0&&tagType<4) //不相容
                        {
                            _alarmTemplateName = null;
                            OnPropertyChanged(() =>AlarmTemplateName);
                            OnPropertyChanged(() =>AlarmRulesStr);
                            return;
                        }
                    }
                    _alarmTemplateName = value;
                    IsModify = true;
                }
                OnPropertyChanged(() =>AlarmTemplateName);
                // AlarmRulesStr is derived from the template name, so it is raised together with
                // it.
                OnPropertyChanged(() =>AlarmRulesStr);
            }
        }

        [CustomDatagridCol(ColumnType.TxtButton, "报警规则", "AlarmRulesStr", MinWidth = 200d, MaxWidth = 400d, ChooseButtonCommand = "ChooseAlarmRuleUICommand", Order = 5, DeleteButtonCommand = "DeleteAlarmRuleUICommand", DataGridColTextDialogEditable = false, ToolTipSource = "AlarmRulesStr")]
        public string AlarmRulesStr
        {
            get
            {
                // The rule text is always computed from the linked template, so assignments to
                // this property have no effect.
                return TemplatesDataGridViewModel.GetAlarmDispalyString(AlarmTemplateName);
            }
            set
            {

            }
        }

        [CustomDatagridCol(ColumnType.TxtOrLabel, "描述", "Description", Order = 6, MinWidth = 150d)]
        public string Description
        {
            get { return _Description; }
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    OnPropertyChanged(() => Description);
                    IsModify = true;
                }

            }
        }

        private int GetTagType(string tagPath)
        {
            if (string.IsNullOrWhiteSpace(tagPath))
            {
                // Code 4 stands for "no tag linked", which is kept apart from the int.MinValue
                // failure code.
                return 4;
            }
            return CheckTagPath(tagPath);
        }

        /// <summary>
        /// 获取变量类型
        /// </summary>
        /// <returns></returns>
        private int CheckTagPath(string tagPath)
        {
            var tagType = int.MinValue;
            // The Tag module is asked first and the SubTag module only when the Tag module does
            // not resolve the path.
            if (UICmdContainer.GetInstance().GetUICmd(ModuleType.Tag).GetTagType(tagPath, out tagType)) return tagType;
            if (UICmdContainer.GetInstance().GetUICmd(ModuleType.SubTag).GetTagType(tagPath, out tagType)) return tagType;
            return int.MinValue;
        }

        public object ChooseAlarmRule(params object[] parameters)
        {
            try
            {
                // When the stored name finds no template, the link is cleared and a new template
                // is made whose type comes from the tag. An unknown tag falls back to
                // AlarmType.NULL.
                var t = TemplatesDataGridViewModel.GetAlarmTemplateByName(AlarmTemplateName);
                if (t == null)
                {
                    AlarmTemplateName = null;
                    int tagType = GetTagType(TagPath);
                    t = AlarmTemplateViewModel.CreateNewInstance("Template", tagType == int.MinValue ? AlarmType.NULL : (AlarmType)tagType);

                }
                else
                {
                    // Editing a clone leaves the shared template untouched when the rule dialog is
                    // cancelled.
                    t = t.Clone();
                }
                bool? result = t.ShowRuleConfigView();
                if (result.HasValue && result.Value)
                {
                    // The name returned by Add is stored, and it still goes through the
                    // AlarmTemplateName compatibility check.
                    AlarmTemplateName = TemplatesDataGridViewModel.Add(t.Name, t);
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
                ScadaWorkbenchManager.ShowException(e, "选择报警规则出现异常");
            }
            
            return null;
        }

        public object DeleteAlarmRule(params object[] parameters)
        {
            // The link is only cleared after the user confirms. The template itself stays in the
            // template list.
            var result = ScadaWorkbenchManager.AskQuestion("确实删除报警规则？", "提示");
            if (result)
            {
                AlarmTemplateName = null;
                IsModify = true;
                return null;
            }
            return null;
        }

        private object ChooseAlarmTag(params object[] paremeters)
        {
            try
            {
                AlarmType at = TemplatesDataGridViewModel.GetAlarmType(AlarmTemplateName);
                ValueEnum valueEnum;
                // Limits the browser to the value type the linked template expects: BIT gives
                // Bool, INT gives Int16, REAL gives Float, and no template or another type gives
                // any type.
                valueEnum = at == AlarmType.BIT
                    ? ValueEnum.BoolVarType
                    : (at == AlarmType.INT
                        ? ValueEnum.Int16VarType
                        : (at == AlarmType.REAL ? ValueEnum.FloatVarType : ValueEnum.AnyType));

                // The browser opens at the current TagPath and searches both sub-tags and tags. An
                // empty result means it was cancelled.
                string path = UICmdContainer.GetInstance().OpenBrowser(new List<ModuleType>() { ModuleType.SubTag, ModuleType.Tag }, TagPath, null, valueEnum);
                if (string.IsNullOrEmpty(path))
                    return null;
                if (GetTagType(path) < 0)
                {
                    ScadaWorkbenchManager.ShowMessage($"选择变量 {path} 类型不支持报警", "警告");
                    return null;
                }
                // Refuses a tag that another row already links to, so each tag belongs to at most
                // one alarm row.
                if(JudgelLinkTagFullNameExit(path) ==  true)
                {
                    ScadaWorkbenchManager.ShowMessage($"选择变量 {path} 已关联", "警告");
                    return null;
                }

                // Goes through the TagPath setter, which may unlink a template of a different
                // type.
                TagPath = path;

            }
            catch (Exception e)
            {
                Logger.Exception(e);
                ScadaWorkbenchManager.ShowException(e, "关联变量出现异常");
            }

            return null;
        }

        private object ChooseAlarmChildrenTag(params object[] paremeters)
        {
            try
            {
                // Child tags are kept as one semicolon-separated string. For example, "A;B"
                // becomes ["A","B"]. An empty string is turned into an empty list, because Split
                // would give one empty entry.
                var selectTagChildrenViewModel = new SelectTagChildrenViewModel(string.IsNullOrEmpty(TagChildren) ? new List<string>() : TagChildren.Split(';').ToList());
                var selectTagChildren=new View.SelectTagChildrenView(selectTagChildrenViewModel);
                var autoPopFrm = new AutoPopFrm() { ContentSource = selectTagChildren };
                var r=ScadaWindowManager.ShowWindow(autoPopFrm.CreateWindowSetting("子变量选择"));
                if (r ==true)
                {
                    // Only a confirmed dialog writes the selection back, joined with ";" again.
                    TagChildren = string.Join(";", selectTagChildrenViewModel.SelectedFullPaths.ToArray());
                }

            }
            catch (Exception e)
            {
                Logger.Exception(e);
                ScadaWorkbenchManager.ShowException(e, "关联子变量出现异常");
            }
            return null;
        }

        public object DeleteAlarmChildrenTag(params object[] parameters)
        {
            TagChildren = string.Empty;
            OnPropertyChanged(() => TagChildren);
            return null;
        }

        public bool JudgelLinkTagFullNameExit(string TagPath)
        {
            // Scans the sibling rows of the parent grid. The parameter hides the property of the
            // same name, so the path that was passed in is compared.
            bool reslut = false;
            AlarmDatagridViewModel viewModel = Parent as AlarmDatagridViewModel;
            try
            {
                if (viewModel.ChildViewModels != null)
                {
                    foreach (var v in viewModel.ChildViewModels)
                    {
                        var alarmItem = v as AlarmItemViewModel;
                        // This row is skipped by comparing names, which depends on names being
                        // unique in the grid.
                        if (alarmItem.TagPath == TagPath && alarmItem.Name != Name)
                        {
                            reslut = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return reslut;
        }

        public object DeleteAlarmTag(params object[] parameters)
        {
            // Confirmation is only asked for when a template is linked, because removing the tag
            // also removes that link.
            if (AlarmTemplateName != null)
            {
                var result = ScadaWorkbenchManager.AskQuestion("确定删除关联变量？（删除关联变量，对应的报警规则也会删除）", "提示");
                if (!result)
                    return null;
            }

            // A null path maps to type code 4, so the setter accepts it. The template is then
            // cleared explicitly.
            TagPath = null;
            IsModify = true;
            AlarmTemplateName = null;
            OnPropertyChanged(()=>TagPath);
            return null;
        }

        public object Clone()
        {
            // Makes a shallow copy: the model, commands and condition view model are shared with
            // the original row.
            return MemberwiseClone();
        }

        [Reference(DisplayName = "报警条件配置")]
        public BaseAlarmConditionConfigViewModel BaseAlarmConditionConfigViewModel
        {
            get
            {
                return _baseAlarmConditionConfigViewModel;
            }
            set
            {
                if (_baseAlarmConditionConfigViewModel != value)
                {
                    _baseAlarmConditionConfigViewModel = value;
                    // Each new condition view model gets this row as its parent.
                    if (_baseAlarmConditionConfigViewModel != null) _baseAlarmConditionConfigViewModel.Parent = this;
                    OnPropertyChanged(() => BaseAlarmConditionConfigViewModel);
                }

            }
        }
        private string _alarmCondition;
        private string _alarmTemplateName;
        private string _Description;
        private BaseAlarmConditionConfigViewModel _baseAlarmConditionConfigViewModel;
        private string _tagPath;

        public string AlarmConditionConfigString
        {
            get
            {
                // Serialises the current condition to JSON, or gives an empty string when there is
                // none.
                return GetAlarmConditionStr(BaseAlarmCondition);
            }
            // A blank string becomes a no-condition config. Otherwise the JSON is deserialised and
            // the condition view model is rebuilt from it.
            set { SetAlarmCondition(string.IsNullOrWhiteSpace(value) ? new AlarmNoneConditionConfig() : JsonHelper.JsonDeserialize<BaseAlarmConditionConfig>(value)); }
        }


        public override void LoadModel()
        {
            var alarmItem = Model as AlarmItem;
            if (alarmItem == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            // FirstLoad turns off the name, tag-type and template checks so stored values load as
            // they are.
            FirstLoad = true;
            try
            {
                Name = alarmItem.Name;
                TagPath = alarmItem.TagPath;
                TagChildren = alarmItem.TagChildren;
                AlarmTemplateName = alarmItem.TemplateLink;
                Description = alarmItem.Description;
                // An exception here, for example from a null ConditionConfig, is logged and the
                // rest of the load is skipped. The flags below are still reset.
                SetAlarmCondition(alarmItem.ConditionConfig);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            // The setters above set IsModify, so it is cleared only after loading to show the row
            // as unchanged.
            FirstLoad = false;
            IsModify = false;
        }

        private void SetAlarmCondition(BaseAlarmConditionConfig config)
        {
            // The config must not be null, because its ConditionType is read right away.
            BaseAlarmCondition = config;
            AlarmCondition = BaseAlarmCondition.ConditionType == ConditionType.None ?
                                    "无条件" :
                                    (BaseAlarmCondition.ConditionType == ConditionType.ConditionExpr ? "条件表达式" : "表达式触发");

            // ConditionExpr is edited through an expression view model, other non-None types
            // through a start/stop view model, and None has no view model.
            if (BaseAlarmCondition.ConditionType == ConditionType.ConditionExpr)
            {
                BaseAlarmConditionConfigViewModel = new AlarmExpressionConfigViewModel(this.BaseAlarmCondition)
                {
                    Parent = this
                };
            }
            else if (BaseAlarmCondition.ConditionType != ConditionType.None)
            {
                BaseAlarmConditionConfigViewModel = new AlarmStartStopConfigViewModel(this.BaseAlarmCondition)
                {
                    Parent = this
                };
            }
            else
            {
                BaseAlarmConditionConfigViewModel = null;
            }
        }

        private string GetAlarmConditionStr(BaseAlarmConditionConfig config)
        {
            return config != null ? JsonHelper.JsonSerialize(config) : string.Empty;
        }

        public override void SaveModel()
        {
            var alarmItem = Model as AlarmItem;
            if (alarmItem == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                alarmItem.Name = Name;
                alarmItem.TagPath = TagPath;
                alarmItem.TagChildren = TagChildren;
                alarmItem.Description = Description;
                alarmItem.TemplateLink = AlarmTemplateName;
                // The cached template name is cleared on every save.
                CacheTemplateName = string.Empty;
                if (BaseAlarmConditionConfigViewModel != null)
                {
                    // The condition view model writes its own model first, and that model is then
                    // stored on the item.
                    BaseAlarmConditionConfigViewModel.SaveModel();
                    alarmItem.ConditionConfig = BaseAlarmConditionConfigViewModel.Model as BaseAlarmConditionConfig;
                }
                else
                {
                    // With no condition view model, a fresh no-condition config is stored on both
                    // the item and this row. Assigning BaseAlarmCondition also sets IsModify.
                    alarmItem.ConditionConfig = BaseAlarmCondition = new AlarmNoneConditionConfig();
                }

            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }
    }
}
