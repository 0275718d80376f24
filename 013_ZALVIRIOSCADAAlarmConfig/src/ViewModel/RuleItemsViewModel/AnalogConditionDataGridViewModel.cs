/*
 * Edits the child items of an analog-condition alarm rule as rows of a data grid. The constructor
 * binds an IAlarmRule, creating an empty AnalogConditionRule when given null. LoadModel wraps each
 * AnalogCalculatorRuleItem child in an AnalogConditionViewModel row, and SaveModel rebuilds the
 * rule's ChildRules from those rows. Add, Remove and Import change the row set. Import and Export
 * go through ImportAndExportHelper with a lazily built column map, and Clone produces a copy of
 * the grid with copied rows.
 */
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;

using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;


using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel
{
    public class AnalogConditionDataGridViewModel : CustomDataGridViewModel, IRuleItemViewModel
    {
        /// <summary>
        /// 导入与导出列配置
        /// </summary>
        private List<ZALVIRIO.SCADA.Helper.ExcellHelper.ColumnInfo> _columnInfos;

        public List<ZALVIRIO.SCADA.Helper.ExcellHelper.ColumnInfo> ColumnInfos
        {
            // Built from GetImportAndExportColumnInfos on first read and reused afterwards.
            // Assigning null makes the next read rebuild it.
            get { return _columnInfos ?? (_columnInfos = GetImportAndExportColumnInfos()); }
            set { if (value != _columnInfos) _columnInfos = value; }
        }

        public IAlarmRule AlarmRule { get; set; }

        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// When false, SaveModel writes every item back with Enable forced to false.
        /// </summary>
        public bool IsSave { get; set; } = true;

        public AlarmRuleType AlarmRuleType { get; set; } = AlarmRuleType.AnalogCondition;

        /// <summary>
        /// Hides the batch-add, insert and save toolbar buttons, then fills the rows from the rule
        /// at once, so the rows reflect the rule's ChildRules as they are at construction.
        /// </summary>
        public AnalogConditionDataGridViewModel(IAlarmRule alarmRule)
        {
            if (alarmRule == null)
            {
                alarmRule = new AnalogConditionRule();
            }

            AlarmRule = alarmRule;
            Model = alarmRule;
            Name = alarmRule.Name;
            HiddenToolBatchAddButton = true;
            HiddenToolInsetButton = true;
            HiddenToolSaveButton = true;
            LoadModel();
        }

        /// <summary>
        /// Removes all rows and marks the grid modified. It returns true whenever it completes, and
        /// exceptions propagate to the caller.
        /// </summary>
        public override bool Clear()
        {
            try
            {
                bool ret = true;
                ClearChilds();
                IsModify = true;
                return ret;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void LoadModel()
        { 
            // A rule of any other type yields no rows. Each child is cast with as, so a child of
            // another type reaches the row constructor as null.
            if (AlarmRule.AlarmRuleType == AlarmRuleType.AnalogCondition)
            {
                if (AlarmRule.ChildRules?.Count > 0)
                {
                    foreach (var item in (AlarmRule as AnalogConditionRule).ChildRules)
                    {
                        AnalogCalculatorRuleItem cur = item as AnalogCalculatorRuleItem;
                        var curViewModel = new AnalogConditionViewModel(this, cur);
                        AddChild(curViewModel);
                    }
                }
            }
        }

        public override void SaveModel()
        {
            try
            {
                // ChildRules is cleared first and refilled in row order, so the saved list follows
                // the grid. An exception is logged and not rethrown, which leaves only the items
                // added before it.
                var rule = this.AlarmRule as AnalogConditionRule;
                rule.ChildRules.Clear();
                if (ChildViewModels != null && ChildViewModels.Count > 0)
                {
                    foreach (BaseViewModel child in ChildViewModels)
                    {
                        // Each row pushes its edits into its own model before that model is
                        // collected.
                        child.SaveModel();
                        AnalogCalculatorRuleItem ruleItemModel = child.Model as AnalogCalculatorRuleItem;
                        // Every saved item is marked as not a system rule.
                        ruleItemModel.IsSysRule = false;
                        if (!IsSave)
                        {
                            ruleItemModel.Enable = false;
                        }
                        rule.ChildRules.Add(ruleItemModel);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }


        public override bool Add()
        {
            try
            {
                AnalogCalculatorRuleItem analog = new AnalogCalculatorRuleItem();

                AnalogConditionViewModel n = new AnalogConditionViewModel(this, analog);
                // With a row selected, the new row is a clone of it. It is renamed to the prefix
                // from GetIOTagFrontName plus GetMaxNum's result plus one, with FirstLoad held
                // true during the rename and reset after. Without a selection, an enabled row with
                // a fixed name and description is added. The method returns true even on error;
                // errors are only logged.
                if (SelectedRow is AnalogConditionViewModel selectedRow)
                {
                    n = selectedRow.Clone();
                    n.FirstLoad = true;
                    var fName = GetIOTagFrontName(selectedRow.Name);
                    n.Name = GetNewName(fName, GetMaxNum(fName) + 1);
                    n.FirstLoad = false;
                    AddChild(n);
                }
                else
                {
                    string name = "ConditionType1";
                    var child = new AnalogConditionViewModel(this, analog);
                    child.Name = name;
                    child.Enable = true;
                    child.Description = "定值自定义报警";
                    AddChild(child);
                }

            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            return true;
        }

        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                bool ret = true;
                // A null selection returns false without touching the rows. Otherwise the row goes
                // to RemoveChild with true as its second argument.
                if (selectedBaseViewModel == null)
                {
                    return ret = false;
                }

                RemoveChild(selectedBaseViewModel, true);
                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public override bool Import(string fileName, out string error)
        {
            error = "";
            // Snapshot of the current rows, so they can be put back if the import yields nothing.
            ObservableCollection<BaseViewModel> oldChilds = new ObservableCollection<BaseViewModel>();
            if (ChildViewModels.Count > 0)
            {
                foreach (BaseViewModel curConfigFile in ChildViewModels)
                {
                    oldChilds.Add(curConfigFile);
                }
            }

            try
            {
                Clear();
                var importCol = ImportAndExportHelper.Import<AnalogConditionViewModel>(fileName, ColumnInfos, out error);
                // An empty or failed import restores the snapshot and returns false, with error
                // holding whatever the helper reported.
                if (importCol == null || importCol.Count <= 0)
                {

                    if (oldChilds.Count > 0)
                    {
                        foreach (BaseViewModel curConfigFile in oldChilds)
                        {
                            AddChild(curConfigFile);
                        }
                    }
                    return false;
                }
                // Holds names seen so far in this import. A repeated name gets a "Repeat" suffix
                // numbered from 1: a second row "A" becomes "ARepeat1", and if CheckExistSameName
                // reports that as taken, "ARepeat2" is tried next, and so on.
                var hsTable = new Hashtable();
                this.Clear();
                foreach (AnalogConditionViewModel child in importCol)
                {
                    if (hsTable.Contains(child.Name))
                    {
                        int num = 1;
                        string newName = child.Name + "Repeat" + num.ToString();
                        while (CheckExistSameName(hsTable, newName))
                        {
                            num++;
                            newName = child.Name + "Repeat" + num.ToString();
                        }

                        child.Name = newName;
                    }
                    child.FirstLoad = false;
                    hsTable.Add(child.Name, child.Name);
                    AddChild(child);
                }
                // The success note, with the imported row count, is appended after any text the
                // helper already put into error.
                error = error + " 导入成功（共" + importCol?.Count + "行）！";
            }
            catch (Exception)
            {
                throw;
            }
            return true;

        }


        public override bool Export(string fileName, out string error)
        {
            try
            {
                // Writes the current rows using the same column map as Import. Exceptions
                // propagate.
                return ImportAndExportHelper.Export(fileName, ChildViewModels, ColumnInfos, out error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Maps six row properties to sheet headers, each with an optional validation rule and
        /// converter. Enable, Name and AlarmLevel carry validation rules. Enable is converted
        /// through BoolConvert and AlarmLevel through an int/string enum converter.
        /// </summary>
        private List<ColumnInfo> GetImportAndExportColumnInfos()
        {
            List<ColumnInfo> list = new List<ColumnInfo>();
            list.Add(ImportOrExportHelp.GetColumnInfo("Enable", "是否启用", new NotNullRule(), new BoolConvert()));
            list.Add(ImportOrExportHelp.GetColumnInfo("Name", "类型", new NotNullRule(), null));
            list.Add(ImportOrExportHelp.GetColumnInfo("LimitValue", "限值", null, null));
            list.Add(ImportOrExportHelp.GetColumnInfo("AlarmLevel", "级别", new AlarmLevelRule(), new IntAndStringEnumConverter<AlarmLevel>()));
            list.Add(ImportOrExportHelp.GetColumnInfo("AlarmContent", "报警内容", null, null));
            list.Add(ImportOrExportHelp.GetColumnInfo("Description", "描述", null, null));

            if (list?.Count > 0)
            {
                // Only the first column gets constructor arguments: this grid as parent and a null
                // rule item. This matches the two-argument AnalogConditionViewModel constructor
                // used in Add.
                list[0].ModelConstructParameters = new object[] { this, null };
            }
            return list;
        }

        public override string GetDefaultExportFileName()
        {
            // The name combines a fixed prefix with today's date in year-month-day form.
            return string.Format("AnalogCondition.{0}", DateTime.Now.Date.ToString("yyy-MM-dd"));
        }

        /// <summary>
        /// Linear search that returns the first row with exactly that name. It returns null for a
        /// null or empty collection or when nothing matches.
        /// </summary>
        private AnalogConditionViewModel GetIOTagViewModelWithName(ObservableCollection<AnalogConditionViewModel> conditionViewModels, string name)
        {
            AnalogConditionViewModel temp = null;
            if (conditionViewModels?.Count > 0)
            {
                foreach (AnalogConditionViewModel child in conditionViewModels)
                {
                    if (child.Name == name)
                    {
                        temp = child;
                        break;
                    }
                }
            }
            return temp;
        }

        public IRuleItemViewModel Clone()
        {
            // The copy starts from a fresh grid built on its own new AnalogConditionRule. Each row
            // clone has Parent set to null and its Name and LimitValue copied explicitly before
            // being added.
            AnalogConditionDataGridViewModel cur = new AnalogConditionDataGridViewModel(null);
            cur.Name = this.Name;
            foreach (BaseViewModel child in ChildViewModels)
            {
                var temp = (child as AnalogConditionViewModel).Clone();
                temp.Parent = null;
                temp.Name = child.Name;
                temp.LimitValue = (child as AnalogConditionViewModel).LimitValue;
                cur.AddChild(temp);
            }
            return cur;
        }

        public override void Dispose()
        {
            
        }
    }
}
