/*
 * Edits an analog-condition rule as a grid of AnalogConditionViewModel rows. The constructor
 * adopts the given rule, or a new AnalogConditionRule when it is null, and LoadModel wraps each
 * child item in a row. SaveModel asks each row to write its own model, then rebuilds the rule's
 * ChildRules from those models in row order. Import and Export move rows through
 * ImportAndExportHelper using a column list that is built the first time ColumnInfos is read.
 * Import renames duplicate names with a "Repeat" suffix, and Clone builds a detached copy of the
 * grid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataCheck.Interface;
using ZALVIRIO.SCADA.DataCheck.Rules;
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;
using ZALVIRIO.SCADA.Helper;
using static ZALVIRIO.SCADA.Helper.ExcellHelper.ImportAndExportHelper;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Helper.ExcellHelper;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel
{
    public class AnalogConditionDataGridViewModel : CustomDataGridViewModel, IRuleItemViewModel
    {
        /// <summary>
        /// Stays null until the ColumnInfos getter first runs, unless a list is assigned directly.
        /// </summary>
        private List<ColumnInfo> _columnInfos;

        public List<ColumnInfo> ColumnInfos
        {
            // The first read builds the four import/export columns and caches them, so later
            // reads, including those made by Import and Export, share one list.
            get => _columnInfos ?? (_columnInfos = GetImportAndExportColumnInfos());
            set
            {
                if (value == _columnInfos)
                {
                    return;
                }

                _columnInfos = value;
            }
        }

        /// <summary>
        /// The constructor assigns the same object to Model, so both names refer to one rule.
        /// </summary>
        public IDataCheckRule  AlarmRule { get; set;  }
   

        protected override bool IsModelMap { get; set; } = true;



        /// <summary>
        /// When false, SaveModel turns off Enable on every child item it writes back.
        /// </summary>
        public bool IsSave { get; set; } = true;

        public RuleType AlarmRuleType { get; set; } = RuleType.AnalogCondition;
        

       
        /// <summary>
        /// A null argument is replaced by a new AnalogConditionRule, so AlarmRule is set before
        /// LoadModel reads it. The batch-add, insert and save toolbar buttons are hidden before any
        /// rows are loaded.
        /// </summary>
        public AnalogConditionDataGridViewModel(IDataCheckRule alarmRule)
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
        /// Marks the grid as modified even when it had no rows, and returns true unless ClearChilds
        /// throws.
        /// </summary>
        public override bool Clear()
        {
            try
            {
                var result = true;
                ClearChilds();
                IsModify = true;

                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Rows are built only when the rule reports RuleType.AnalogCondition. For any other type
        /// the grid stays empty, and each child is cast to AnalogCalculatorRuleItem before it is
        /// wrapped.
        /// </summary>
        public override void LoadModel()
        {
           if (AlarmRule.RuleType == RuleType.AnalogCondition)
            {
                // 加载子节点

                if (AlarmRule.ChildRules?.Count > 0)
                {
                    foreach (var item in (AlarmRule as AnalogConditionRule).ChildRules)
                    {
                        var childRule = item as AnalogCalculatorRuleItem;
                        var childVm = new AnalogConditionViewModel(this, childRule);
                        AddChild(childVm);
                    }
                }
            }

        }

        public override void SaveModel()
        {
            try
            {
                var rule = AlarmRule as AnalogConditionRule;
                // The list is cleared before the rows are walked, so an exception part way leaves
                // the rule with only the rows saved so far; the exception is logged and rethrown
                // to the caller.
                rule.ChildRules.Clear();
                if (ChildViewModels != null && ChildViewModels.Count > 0)
                {
                    foreach (var childVM in ChildViewModels)
                    {
                        // Each row first copies its fields into its own model. That model is then
                        // flagged as a non-system rule and appended, so ChildRules ends up in the
                        // grid's row order.
                        childVM.SaveModel();
                        AnalogCalculatorRuleItem model = childVM.Model as AnalogCalculatorRuleItem;
                        model.IsSysRule = false;
                        if (!IsSave)
                        {
                            model.Enable = false;
                        }
                        rule.ChildRules.Add(model);
                    }

                }



            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                throw;
            }

        }

        /// <summary>
        /// With a row of this type selected, the new row is a clone of it. Its name is the front
        /// part from GetIOTagFrontName plus the number that follows GetMaxNum, and FirstLoad is
        /// true only while that name is assigned. Without such a selection, an enabled row named
        /// ConditionType1 is added. Both paths return true.
        /// </summary>
        public override bool Add()
        {
            try
            {
                var childRule = new AnalogCalculatorRuleItem();
                AnalogConditionViewModel vm = new AnalogConditionViewModel(this, childRule);
                if (SelectedRow is AnalogConditionViewModel childClone)
                {
                    vm = childClone.Clone();
                    vm.FirstLoad = true;
                    var tagName = GetIOTagFrontName(childClone.Name);
                    vm.Name = GetNewName(tagName, GetMaxNum(tagName) + 1);
                    vm.FirstLoad = false;
                    AddChild(vm);
                }
                else
                {
                    var name = "ConditionType1";
                    var childVm = new AnalogConditionViewModel(this, childRule);
                    childVm.Name = name;
                    childVm.Enable = true;
                    childVm.Description = "定值自定义数据校验";
                    AddChild(childVm);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);

                return true;
            }


            return true;
        }

        /// <summary>
        /// A null argument returns false and leaves the rows untouched. Otherwise the row goes to
        /// RemoveChild with true.
        /// </summary>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                var result = true;
                if (selectedBaseViewModel == null)
                {
                    return result = false;
                }
                RemoveChild(selectedBaseViewModel, true);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 从文件导入规则
        /// </summary>
        public override bool Import(string fileName, out string error)
        {
            // The current rows are held in a temporary list because Clear drops them before the
            // helper reads the file. If the helper returns null or no rows, they are added back
            // and false is returned. On success, error carries the helper's message followed by
            // the row count.
            error = "";

            try
            {
                //临时保存原有的变量数据
                var tempConditionViewModels = new ObservableCollection<BaseViewModel>();
                if (ChildViewModels.Count > 0)
                {
                    foreach (var viewModel in ChildViewModels)
                    {
                        tempConditionViewModels.Add(viewModel);
                    }
                }

                //清空当前变量
                Clear();

                var importAnalogConditionViewModels = ImportAndExportHelper.Import<AnalogConditionViewModel>(fileName, ColumnInfos, out error);
                if (importAnalogConditionViewModels == null || importAnalogConditionViewModels.Count <= 0)
                {
                    //导入失败，还原变量列表
                    if (tempConditionViewModels.Count > 0)
                    {
                        foreach (var tempViewModel in tempConditionViewModels)
                        {
                            AddChild(tempViewModel);
                        }
                    }
                    return false;
                }


                //整理变量命名
                var newNameHashtable = new Hashtable();
                //清除当前变量子节点
                Clear();
                // The hashtable collects every name added so far. A name already in it gets
                // "Repeat" plus a counter, and the counter rises while CheckExistSameName reports
                // the candidate as taken. For example, a second "A" becomes "ARepeat1" when that
                // name is not reported taken.
                foreach (var conditionViewModel in importAnalogConditionViewModels)
                {
                    //检查整理命名
                    if (newNameHashtable.Contains(conditionViewModel.Name))
                    {
                        int repeatNum = 1;
                        string newTagName = conditionViewModel.Name + "Repeat" + repeatNum;
                        while (CheckExistSameName(newNameHashtable, newTagName))
                        {
                            repeatNum++;
                            newTagName = conditionViewModel.Name + "Repeat" + repeatNum;
                        }

                        conditionViewModel.Name = newTagName;
                    }

                    conditionViewModel.FirstLoad = false;

                    newNameHashtable.Add(conditionViewModel.Name, conditionViewModel.Name);

                    AddChild(conditionViewModel);

                }

                error += " 导入成功（共" + importAnalogConditionViewModels?.Count + "行）！";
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
                error = "";
                // Hands the helper the live row collection together with the cached column list,
                // and returns the helper's result and message.
                return ImportAndExportHelper.Export(fileName, ChildViewModels, ColumnInfos, out error);
            }
            catch (Exception)
            {
                throw;
            }



        }

        /// <summary>
        /// Enable is required and goes through BoolConvert, Name is required, and LimitValue and
        /// Description are optional. The first column also carries the constructor arguments (this,
        /// null), in the same parent-then-item order that Add uses to build rows.
        /// </summary>
        private List<ColumnInfo> GetImportAndExportColumnInfos()
        {
            var infoList = new List<ColumnInfo>();
            infoList.Add(ImportOrExportHelp.GetColumnInfo("Enable", "是否启用", new NotNullRule(), new BoolConvert()));
            infoList.Add(ImportOrExportHelp.GetColumnInfo("Name", "类型", new NotNullRule(), null));
            infoList.Add(ImportOrExportHelp.GetColumnInfo("LimitValue", "限值", null, null));
            infoList.Add(ImportOrExportHelp.GetColumnInfo("Description", "描述", null, null));
            if (infoList?.Count > 0)
            {
                infoList[0].ModelConstructParameters = new Object[] { this, null };
            }
            return infoList;
        }

        public override string GetDefaultExportFileName()
        {
            // The name is "AnalogCondition." followed by today's date.
            return $"AnalogCondition.{DateTime.Now.Date.ToString("yyy-MM-dd")}";
        }


        /// <summary>
        /// Returns the first row whose name is exactly equal to the given one. It returns null for
        /// a null or empty collection, or when nothing matches.
        /// </summary>
        private AnalogConditionViewModel GetIOTagViewModelWithName(ObservableCollection<AnalogConditionViewModel> conditionViewModels, string name)
        {
            AnalogConditionViewModel ret = null;
            if (conditionViewModels?.Count > 0)
            {
                foreach (var conditionViewModel in conditionViewModels)
                {
                    if (conditionViewModel.Name == name)
                    {
                        ret = conditionViewModel;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// The copy starts from its own new rule, so it shares no model with this grid. Each row
        /// clone gets Parent set to null, then takes its name and limit value from the source row.
        /// </summary>
        public IRuleItemViewModel Clone()
        {
            var ret = new AnalogConditionDataGridViewModel(null);
            ret.Name = this.Name;
            foreach (var item in this.ChildViewModels)
            {
                var clone = (item as AnalogConditionViewModel).Clone();
                clone.Parent = null;
                clone.Name = item.Name;
                clone.LimitValue = (item as AnalogConditionViewModel).LimitValue;
                ret.AddChild(clone);
            }

            return ret;
        }

        public override void Dispose()
        {
            return;
        }
    }
}
