/*
 * Keeps the alarm-template grid: a list of AlarmTemplateViewModel children loaded from an
 * AlarmManager's rule-template dictionary and written back to it by SaveModel. One shared instance
 * is held statically and reached through GetInstance. GetClone builds a second, editable copy that
 * hides most toolbar buttons. In that copy, AlarmTemps maps template names to the alarm items
 * using them, so deletes, merges and renames can re-point those items. SynTemplates then moves the
 * clone's children into the target grid and writes each AlarmTemps key onto its items'
 * AlarmTemplateName. New templates always get a numbered name that no current child uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Alarm.Helper;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Alarm.Interface;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    public class TemplatesDataGridViewModel : CustomDataGridViewModel
    {
        #region Field
        /// <summary>
        /// Shared instance, created or replaced by GetInstance and dropped by ResetInstance.
        /// </summary>
        private static TemplatesDataGridViewModel Instance;

        /// <summary>
        /// TemplatesDataGridViewModel是否是克隆
        /// </summary>
        private bool _isClone;

        /// <summary>
        /// 键值=模板名称，Value为Tempitem的List
        /// </summary>
        private Dictionary<string, List<AlarmItemViewModel>> _alarmTemps;
        #endregion

        public override string FullName
        {
            get { return "AlarmTemplate"; }
        }

        /// <summary>
        /// 克隆的AlarmTemps
        /// </summary>
        public Dictionary<string, List<AlarmItemViewModel>> AlarmTemps
        {
            // Created on first access, so callers never see null. A key present here makes
            // IsUseTemplate treat that template as in use, even when its list is empty.
            get { return _alarmTemps ?? (_alarmTemps = new Dictionary<string, List<AlarmItemViewModel>>()); }
            set { _alarmTemps = value; }
        }

        protected override bool IsModelMap
        {
            get;
            set;
        } = true;

        #region Instance
        /// <summary>
        /// 获取单实例
        /// </summary>
        /// <param name="alarmManager"></param>
        /// <returns></returns>
        public static TemplatesDataGridViewModel GetInstance(AlarmManager alarmManager = null, bool isCreateNew = false)
        {
            // With isCreateNew the old instance is replaced without ClearClone being called on it.
            // A null alarmManager makes the cast in LoadModel fail; that exception is logged, not
            // thrown, and the grid stays empty.
            if (Instance == null || isCreateNew)
            {
                Instance = new TemplatesDataGridViewModel(alarmManager);
            }
            return Instance;
        }

        /// <summary>
        /// 重新设置实例，释放被者方法引用，重新实例化
        /// </summary>
        public static void ResetInstance()
        {
            if (Instance != null)
            {
                // Clears the name-to-item map and disposes every child before the reference is
                // dropped, so the next GetInstance call builds a fresh grid.
                Instance.ClearClone();
                Instance = null;
            }
        }
        #endregion

        #region Structure
        /// <summary>
        /// viewmodel构造
        /// </summary>
        /// <param name="alarmManager"></param>
        private TemplatesDataGridViewModel(AlarmManager alarmManager)
        {
            // Model must be assigned before LoadModel, which reads the templates from it.
            Model = alarmManager;
            this.Name = "AlarmTemplate";
            this.LoadModel();
        }

        /// <summary>
        /// viewmodel克隆
        /// </summary>
        /// <param name="baseViewModels"></param>
        private TemplatesDataGridViewModel(List<BaseViewModel> baseViewModels)
        {
            // Turns on the AlarmTemps bookkeeping in Remove and TempItemReNamed.
            _isClone = true;
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolSaveButton = true;
            // Clear stays available in the clone so ClearButton can delete unused templates and
            // merge duplicates there.
            HiddenToolClearButton = false;
            // The copies are re-parented to this clone; GetClone cleared their previous Parent.
            foreach (BaseViewModel baseViewModel in baseViewModels)
            {
                baseViewModel.Parent = this;
                this.AddChild(baseViewModel);
            }
        }
        #endregion

        #region Methods

        #region Add
        /// <summary>
        /// 添加默认模板
        /// </summary>
        /// <param name="templateName">模板名称</param>
        /// <param name="alarmType">模板布尔值规则类型</param>
        /// <returns></returns>
        public string AddDefault(string templateName, AlarmType alarmType)
        {
            // Fills a new rule template with the default rules for the given alarm type; Add then
            // gives it a unique name.
            RuleTemplate template = new RuleTemplate();
            foreach (var item in AlarmRuleItemHelper.GetDefaultRules(alarmType))
            {
                template.RulesTemplate.Add(item);
            }
            var alarmTem = new AlarmTemplateViewModel(this, template);
            alarmTem.AlarmType = alarmType;

            return this.Add(templateName, alarmTem);
        }

        /// <summary>
        /// 添加报警模板
        /// </summary>
        /// <param name="templateName">模板名称</param>
        /// <param name="alarmTemplateViewModel">报警模板</param>
        /// <param name="isAutoMerge">模板内容是否可自动合并</param>
        /// <returns>模板名称</returns>
        public string Add(string templateName, AlarmTemplateViewModel alarmTemplateViewModel, bool isAutoMerge = false)
        {
            // Invalid names fall back to "Template" before numbering.
            if (!NameValidationHelper.IsValidName(templateName))
            {
                templateName = "Template";
            }
            // The front part of the name plus GetMaxNum + 1 goes to GetNewGroupName, which raises
            // the number until no child has that name.
            templateName = this.GetNewGroupName(this.GetIOTagFrontName(templateName), this.GetMaxNum(templateName) + 1);

            if (alarmTemplateViewModel == null)
            {
                alarmTemplateViewModel = new AlarmTemplateViewModel(this, null);
            }

            alarmTemplateViewModel.Name = templateName;
            alarmTemplateViewModel.Parent = this;

            // The content lookup runs before AddChild, so it cannot match the template being
            // added. With isAutoMerge, an existing template whose full rule string is equal is
            // reused: its name is returned and nothing is added, although the incoming view model
            // has already been renamed.
            var alarmTemplate = GetAlarmTemplateByContent(alarmTemplateViewModel.GetRuleFullString());
            if (isAutoMerge && alarmTemplate != null)
            {
                return alarmTemplate.Name;
            }
            this.AddChild(alarmTemplateViewModel);

            return alarmTemplateViewModel.Name;
        }

        /// <summary>
        /// 根据模板名称获取模板
        /// </summary>
        /// <param name="tempName"></param>
        /// <returns></returns>
        public AlarmTemplateViewModel GetAlarmTemplateByName(string tempName)
        {
            if (ChildViewModels == null)
            {
                return null;
            }
            // Exact, case-sensitive match on the first child with that name; a child that isn't a
            // template yields null.
            return ChildViewModels.FirstOrDefault(m => m.Name == tempName) as AlarmTemplateViewModel;
        }

        /// <summary>
        /// 根据模板规则内容获取模板
        /// </summary>
        /// <param name="ruleContent">模板规则</param>
        /// <returns></returns>
        public AlarmTemplateViewModel GetAlarmTemplateByContent(string ruleContent)
        {
            if (ChildViewModels == null)
            {
                return null;
            }
            // First template, in child order, whose full rule string equals ruleContent exactly.
            return ChildViewModels.OfType<AlarmTemplateViewModel>().FirstOrDefault(m => m.GetRuleFullString() == ruleContent);
        }
        #endregion

        #region Remove
        /// <summary>
        /// 添加一个默认模板或添加当前选中项的克隆模板
        /// </summary>
        /// <returns></returns>
        public override bool Add()
        {
            // With a selected template, a copy of it is added under the selected name's front
            // part. With no selection, a default template of type Others is added under
            // "Template".
            var curTemplate = SelectedRow as AlarmTemplateViewModel;
            string tempName = (curTemplate != null) ? this.GetIOTagFrontName(curTemplate.Name) : "Template";
            if (curTemplate == null)
            {
                AddDefault(tempName, AlarmType.Others);
            }
            else
            {
                var cloneTemplate = curTemplate.Clone();
                Add(tempName, cloneTemplate);
            }
            return true;
        }

        /// <summary>
        /// 按照baseViewmodel删除子项
        /// </summary>
        /// <param name="baseViewModel"></param>
        /// <returns></returns>
        public override bool Remove(BaseViewModel baseViewModel)
        {
            // A single delete goes through the batch path, so the in-use confirmation still
            // applies.
            return Remove(new List<BaseViewModel> { baseViewModel });
        }

        /// <summary>
        /// 批量删除模板，模板正被使用时需确认
        /// </summary>
        /// <param name="baseViewModels">BaseViewmodel的List</param>
        /// <returns></returns>
        private bool Remove(List<BaseViewModel> baseViewModels)
        {
            try
            {
                if (baseViewModels == null || baseViewModels.Count <= 0)
                {
                    return false;
                }
                // One question covers the whole batch. It names the first entry, which may not be
                // the one in use, and declining cancels every deletion.
                if (IsUseTemplate(baseViewModels.Select(m => m.Name).ToList()) && !ScadaWorkbenchManager.AskQuestion($"有报警规则使用到{baseViewModels[0].Name}等模板,确定删除？", "提示"))
                {
                    return false;
                }
                foreach (BaseViewModel rowViewmodel in baseViewModels)
                {
                    // In a clone, the items that used a deleted template move under the
                    // string.Empty key. SynTemplates later writes that key as their
                    // AlarmTemplateName.
                    if (_isClone && this.AlarmTemps.ContainsKey(rowViewmodel.Name))
                    {
                        List<AlarmItemViewModel> alarmItemViewModels = this.AlarmTemps[rowViewmodel.Name];
                        this.AlarmTemps.Remove(rowViewmodel.Name);
                        if (!this.AlarmTemps.ContainsKey(string.Empty))
                        {
                            this.AlarmTemps.Add(string.Empty, new List<AlarmItemViewModel>());
                        }
                        this.AlarmTemps[string.Empty].AddRange(alarmItemViewModels);
                    }
                    // Marks the row and its children Deleted before removing it from the grid.
                    rowViewmodel.SetSelfAndChildrenState(ObjectStatus.Deleted);
                    this.RemoveChild(rowViewmodel, true);
                }
                return true;
            }
            catch (Exception error)
            {
                throw error;
            }
        }

        #endregion

        #region Load Save

        /// <summary>
        /// 从上级AlarmManager中获取对应数据
        /// </summary>
        public override void LoadModel()
        {
            try
            {
                // Clearing first keeps a reload from duplicating rows.
                ClearChilds();
                // One view model per stored template, in the dictionary's enumeration order. An
                // exception stops the loop and is logged, which can leave a partial list.
                foreach (var template in (Model as AlarmManager).DicRuleTemplate.Values)
                {
                    var alarmTemplate = new AlarmTemplateViewModel(this, template);
                    this.AddChild(alarmTemplate);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// 保存到上级AlarmManager中
        /// </summary>
        public override void SaveModel()
        {
            try
            {
                var alarmManager = Model as AlarmManager;
                // Both collections are emptied and rebuilt from the children, so they match the
                // grid exactly. An empty grid leaves them empty and does not set IsModify.
                alarmManager.DicRuleTemplate.Clear();
                alarmManager.AlarmTemplate.Templates.Clear();
                if (ChildViewModels == null || ChildViewModels.Count <= 0)
                {
                    return;
                }
                foreach (var alarmTempate in ChildViewModels)
                {
                    // Each child first writes its edits into its own RuleTemplate model, which is
                    // then read back.
                    alarmTempate.SaveModel();
                    RuleTemplate ruleTemplate = alarmTempate.Model as RuleTemplate;
                    // Dictionary.Add throws on a duplicate template name. The catch logs it, and
                    // the manager keeps only the templates added before it.
                    alarmManager.DicRuleTemplate.Add(ruleTemplate.Name, ruleTemplate);
                    alarmManager.AlarmTemplate.Templates.Add(ruleTemplate);
                }
                // Reached only after every template was stored.
                IsModify = true;
            }
            catch (Exception error)
            {
                Logger.Exception(error);
            }
        }
        #endregion
        /// <summary>
        /// 获取模板名称及所属类型
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetTemplateNames()
        {
            if (ChildViewModels == null)
            {
                return new Dictionary<string, string>();
            }
            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();
            foreach (var template in ChildViewModels)
            {
                // Value is the AlarmType enum name. Every child is cast to AlarmTemplateViewModel,
                // and a duplicate name makes Dictionary.Add throw.
                keyValuePairs.Add(template.Name, (template as AlarmTemplateViewModel).AlarmType.ToString());
            }
            return keyValuePairs;
        }

        /// <summary>
        /// 根据模板名称获取模板类型
        /// </summary>
        /// <param name="tempName">模板名称</param>
        /// <returns></returns>
        public AlarmType GetAlarmType(string tempName)
        {
            if (ChildViewModels == null)
            {
                // Both a missing child list and an unknown name give Others.
                return AlarmType.Others;
            }
            var alarmTemplate = ChildViewModels.FirstOrDefault(m => m.Name == tempName) as AlarmTemplateViewModel;
            if(alarmTemplate==null)
            {
                return AlarmType.Others;
            }
            return alarmTemplate.AlarmType;
        }


        /// <summary>
        /// 通过报警模板的名称获取报警规则的显示字符串
        /// </summary>
        /// <param name="tempName"></param>
        /// <returns></returns>
        public string GetAlarmDispalyString(string tempName)
        {
            if (ChildViewModels == null)
            {
                // Unknown names give an empty display string, not null.
                return string.Empty;
            }
            var alarmTemplate = ChildViewModels.FirstOrDefault(m => m.Name == tempName) as AlarmTemplateViewModel;
            if (alarmTemplate == null)
            {
                return string.Empty;
            }
            return alarmTemplate.AlarmRulesStr;
        }

        /// <summary>
        /// 清理方法
        /// </summary>
        public override void ClearButton()
        {
            // Yes clears with merging, No clears without merging, and Cancel or closing the box
            // does nothing.
            MessageBoxResult messageBoxResult = MessageBox.Show("是否在清理时合并相同报警模板项？", "提示", MessageBoxButton.YesNoCancel);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                ClearNotUseTemp(true);
            }
            else if (messageBoxResult == MessageBoxResult.No)
            {
                ClearNotUseTemp();
            }
        }

        /// <summary>
        /// 模板是否正被使用
        /// </summary>
        /// <param name="baseViewModels">模板名称的List</param>
        /// <returns></returns>
        private bool IsUseTemplate(List<string> baseViewModels)
        {
            // Usage is judged only by AlarmTemps keys. While that map is empty, every template
            // counts as unused.
            foreach (var rowViewmodel in baseViewModels)
            {
                if (AlarmTemps.ContainsKey(rowViewmodel))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 删除未被使用的模板，合并时将内容相同的模板修改为一个模板，其余的删掉
        /// </summary>
        /// <param name="isMerge"></param>
        private void ClearNotUseTemp(bool isMerge = false)
        {
            // Snapshot of the current templates, taken before Remove changes the child list.
            var templates = ChildViewModels.ToArray().OfType<AlarmTemplateViewModel>();
            Dictionary<string, AlarmTemplateViewModel> dictionary = new Dictionary<string, AlarmTemplateViewModel>();
            List<BaseViewModel> delBaseViewModels = new List<BaseViewModel>();
            foreach (var template in templates)
            {
                // Templates no key in AlarmTemps refers to are queued for deletion, whether or not
                // merging is on.
                if (!IsUseTemplate(new List<string>() { template.Name }))
                {
                    delBaseViewModels.Add(template);
                    continue;
                }
                else if (isMerge)
                {
                    // Among templates in use, the first one with a given rule string is kept.
                    // Later ones with the same rules have their items re-pointed to it and are
                    // queued for deletion. For example, if A and B have equal rules and A comes
                    // first, B's items move under A's key and B is deleted.
                    string ruleContent = template.GetRuleFullString();
                    if (dictionary.ContainsKey(ruleContent))
                    {
                        TempItemReNamed(dictionary[ruleContent].Name, template.Name);
                        delBaseViewModels.Add(template);
                    }
                    else
                    {
                        dictionary.Add(ruleContent, template);
                    }
                }
            }
            // In a clone, TempItemReNamed has already taken merged names out of AlarmTemps, so
            // they do not set off Remove's confirmation.
            Remove(delBaseViewModels);
        }

        /// <summary>
        /// 由名称前缀和序号获得不重复的新名称
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public string GetNewGroupName(string strName, long num)
        {
            // Empty or whitespace prefixes become "Template". The recursive call passes the
            // original strName, so the same fallback applies there.
            string _newName = strName;
            if (_newName == null || _newName.Trim() == "")
            {
                _newName = "Template";
            }
            try
            {
                // The number is appended directly. For example, prefix "Template" and num 4 give
                // "Template4"; if a child already has that name, the recursion tries "Template5".
                _newName = _newName + num.ToString().Trim();
                foreach (BaseViewModel _item in ChildViewModels)
                {
                    if (_item.Name == _newName)
                    {
                        // The recursive result is already unique among all children, so later loop
                        // comparisons against it cannot match.
                        _newName = GetNewGroupName(strName, num + 1);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return _newName;
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// 获得克隆
        /// </summary>
        /// <returns></returns>
        internal TemplatesDataGridViewModel GetClone()
        {
            // Every child is cast to AlarmTemplateViewModel. Each copy keeps the original's name,
            // so names stay the same between the clone and the grid it came from.
            List<BaseViewModel> viewModels = new List<BaseViewModel>();
            foreach (var item in ChildViewModels)
            {
                var cloneItem = (item as AlarmTemplateViewModel).Clone();
                cloneItem.Parent = null;
                cloneItem.Name = item.Name;
                viewModels.Add(cloneItem);
            }
            // The private clone constructor re-parents the copies; the new clone's AlarmTemps
            // starts empty.
            TemplatesDataGridViewModel dataGrid = new TemplatesDataGridViewModel(viewModels);
            return dataGrid;
        }

        /// <summary>
        /// 同步报警模板
        /// </summary>
        /// <param name="viewModel"></param>
        internal void SynTemplates(TemplatesDataGridViewModel viewModel)
        {
            // The target's child list is replaced by this instance's child objects themselves, not
            // by copies.
            viewModel.ClearMapViewModel();
            viewModel.ClearChilds();
            foreach (var item in ChildViewModels)
            {
                viewModel.AddChild(item as AlarmTemplateViewModel);
            }
            // Writes each key onto its items, which applies the renames, merges and deletions
            // recorded in AlarmTemps.
            foreach (var alarmTemp in AlarmTemps)
            {
                foreach (var tempItem in alarmTemp.Value)
                {
                    tempItem.AlarmTemplateName = alarmTemp.Key;
                }
            }
        }

        /// <summary>
        /// 报警模板改名,用于克隆
        /// </summary>
        /// <param name="name">新名称</param>
        /// <param name="oldName">原名称</param>
        internal void TempItemReNamed(string name, string oldName)
        {
            // Only a clone re-points items. The items under oldName are added to name's list,
            // which is created if missing, and the oldName key is removed.
            if (this._isClone && this.AlarmTemps.ContainsKey(oldName))
            {
                List<AlarmItemViewModel> alarmItemViewModels = this.AlarmTemps[oldName];
                this.AlarmTemps.Remove(oldName);
                if (!this.AlarmTemps.ContainsKey(name))
                {
                    this.AlarmTemps.Add(name, new List<AlarmItemViewModel>());
                }
                this.AlarmTemps[name].AddRange(alarmItemViewModels);
            }
        }


        /// <summary>
        /// 清空克隆
        /// </summary>
        internal void ClearClone()
        {
            // Empties the name-to-item map, then disposes every child, casting each to
            // AlarmTemplateViewModel.
            this.AlarmTemps.Clear();
            foreach (var item in this.ChildViewModels)
            {
                (item as AlarmTemplateViewModel).Dispose();
            }
        }


        #endregion

        #region Override

        public override void ClearMapViewModel()
        {
            base.ClearMapViewModel();
        }

        #endregion
    }
}
