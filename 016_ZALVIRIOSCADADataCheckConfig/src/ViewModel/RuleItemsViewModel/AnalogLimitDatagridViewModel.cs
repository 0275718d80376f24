/*
 * Shows an analog limit rule's child items as editable grid rows and writes them back to the rule.
 * The constructor stores the rule in AlarmRule and Model and calls LoadModel, which wraps each
 * AnalogCalculatorRuleItem in an AnalogLimitViewModel row. SaveModel later empties the rule's
 * ChildRules and refills them from the rows in grid order. Rows marked IsSysRule are protected:
 * Remove refuses them, Clear keeps them, Export leaves them out and Add never clones them. Import
 * and Export go through ImportAndExportHelper with the columns from ColumnInfos, and Import
 * renames names that repeat inside the file.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.DataCheck.Interface;
using ZALVIRIO.SCADA.DataCheck.Rules;
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel
{
    public class AnalogLimitDatagridViewModel : CustomDataGridViewModel, IRuleItemViewModel
    {
        #region 属性

        /// <summary>
        /// Cache behind ColumnInfos; it stays null until the getter first builds it.
        /// </summary>
        private List<ColumnInfo> _columnInfos;
        public IDataCheckRule AlarmRule { get; set; }

        /// <summary>
        /// Hides the base ColumnInfos. The getter builds the four import/export columns on first
        /// read and returns the same list afterwards; assigning null makes the next read build a
        /// new list.
        /// </summary>
        public new List<ColumnInfo> ColumnInfos
        {
            get { return _columnInfos ?? (_columnInfos = GetImportAndExportColumnInfos()); }
            set
            {
                if (value != _columnInfos)
                {
                    _columnInfos = value;
                }
            }
        }
        protected override bool IsModelMap { get; set; } = true;
        /// <summary>
        /// 保存重用规则，重用的无需保存
        /// </summary>
        public bool IsSave { get; set; } = true;
        /// <summary>
        /// 规则类别设置，由于属性面板所选规则由规则类型控制的，因此添加属性控制，与model的预设规则区分开
        /// </summary>
        public RuleType AlarmRuleType { get; set; } = RuleType.AnalogLimitRule;

        #endregion

        #region 构造函数
        /// <summary>
        /// 模拟量规则配置构造函数
        /// </summary>
        /// <param name="alarmRule"></param>
        public AnalogLimitDatagridViewModel(IDataCheckRule alarmRule)
        {
            // A null rule is replaced by an empty AnalogLimitRule, so AlarmRule and Model are
            // never null after construction; Clone relies on this by passing null.
            if (alarmRule == null)
            {
                alarmRule = new AnalogLimitRule();
            }
            AlarmRule = alarmRule;
            Model = alarmRule;
            HiddenToolInsetButton = true; // 隐藏数据集导入按钮
            HiddenToolBatchAddButton = true; // 隐藏批量添加按钮
            HiddenToolSaveButton = true;
            HiddenToolAddButton = true;
            // LoadModel runs last because it reads AlarmRule, which must already be set, to build
            // the rows.
            LoadModel();
        }
        #endregion

        #region 方法
        /// <summary>
        /// 将类的数据转换为datagrid绑定的数据
        /// </summary>
        public override void LoadModel()
        {
            if (AlarmRule == null)
            {
                return;
            }
            Name = AlarmRule.Name;

            // Rows are built only for analog limit rules; for any other rule type only the name is
            // loaded and the grid stays empty.
            if (AlarmRule.RuleType == RuleType.AnalogLimitRule)
            {
                if (AlarmRule.ChildRules?.Count > 0)
                {
                    foreach (var analogLimit in (AlarmRule as AnalogLimitRule).ChildRules)
                    {
                        // Each child is treated as an AnalogCalculatorRuleItem, and its
                        // description is filled in before the row copies it.
                        var calculator = analogLimit as AnalogCalculatorRuleItem;
                        GetInitDescription(calculator);
                        // IsSysRuleEdit is the inverse of IsSysRule, so system rows load as not
                        // editable and user rows as editable.
                        var viewModel = new AnalogLimitViewModel(this, calculator) { IsSysRuleEdit = !(calculator.IsSysRule) };
                        AddChild(viewModel);
                    }
                }
            }
        }
        /// <summary>
        /// 将datagrid显示的数据转换为类可以保存的数据。
        /// </summary>
        public override void SaveModel()
        {
            // The rule's child list is emptied first, so with no rows the saved rule ends up with
            // no items at all.
            AnalogLimitRule alarmRuleView = AlarmRule as AnalogLimitRule;
            alarmRuleView.ChildRules.Clear();
            if (ChildViewModels == null || ChildViewModels.Count <= 0)
            {
                return;
            }
            foreach (var analogLimit in ChildViewModels)
            {
                // Each row first writes its values into its own rule item, and then that item is
                // added back to the rule in row order.
                analogLimit.SaveModel();
                AnalogCalculatorRuleItem calculator = analogLimit.Model as AnalogCalculatorRuleItem;
                // When IsSave is false, every saved item is switched off, but it is still added to
                // the rule.
                if (!IsSave)
                {
                    calculator.Enable = false;
                }
                alarmRuleView.ChildRules.Add(calculator);
            }
        }
        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        public override bool Add()
        {
            try
            {
                AnalogLimitViewModel analogLimitViewModel = null;
                // A selected user row is copied. With no selection, a selected system row, or a
                // selection of another type, a fresh LimitType row is created instead.
                AnalogLimitViewModel model = SelectedRow as AnalogLimitViewModel;
                if (model != null && !model.IsSysRule)
                {
                    // The copy is forced to be an editable user row. Its name keeps the selected
                    // row's prefix from GetIOTagFrontName and takes one more than GetMaxNum for
                    // that prefix.
                    analogLimitViewModel = model.Clone();
                    analogLimitViewModel.IsSysRule = false;
                    analogLimitViewModel.IsSysRuleEdit = true;
                    // FirstLoad is true while the new name is assigned and false again right
                    // after.
                    analogLimitViewModel.FirstLoad = true;
                    string name = GetIOTagFrontName(model.Name);
                    analogLimitViewModel.Name = GetNewName(name, GetMaxNum(name) + 1L);
                    analogLimitViewModel.FirstLoad = false;
                }
                else
                {
                    AnalogCalculatorRuleItem analogCalculatorRuleItem = new AnalogCalculatorRuleItem();
                    string str = "LimitType";
                    analogCalculatorRuleItem.IsSysRule = false;
                    analogLimitViewModel = new AnalogLimitViewModel(this, analogCalculatorRuleItem);
                    analogLimitViewModel.IsSysRuleEdit = true;
                    // For example, if GetMaxNum("LimitType") returns 4, the new row is named by
                    // GetNewName("LimitType", 5); it starts enabled with the description
                    // 限值自定义数据校验.
                    analogLimitViewModel.Name = GetNewName(str, GetMaxNum(str) + 1L);
                    analogLimitViewModel.Enable = true;
                    analogLimitViewModel.Description = "限值自定义数据校验";
                }
                if (analogLimitViewModel != null)
                {
                    AddChild(analogLimitViewModel);
                }
                else
                {
                    Logger.Info("analogLimitViewModel is null");
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, and Add returns true on every path,
                // including failures.
                Logger.Exception(ex);
            }
            return true;
        }

        /// <summary>
        /// 删除报警规则操作
        /// </summary>
        /// <param name="selectedBaseViewModel">选中要删除的行</param>
        /// <returns></returns>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                bool rr = true;
                // A null row or a system row is refused with false; only user rows reach
                // RemoveChild.
                if (selectedBaseViewModel == null)
                    return rr = false;
                if ((selectedBaseViewModel as AnalogLimitViewModel).IsSysRule == true)
                {
                    return false;
                }

                RemoveChild(selectedBaseViewModel, true);

                return rr;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 判断模拟量限值设置是否有被修改
        /// </summary>
        public bool JudegAnalogLimitEdit()
        {
            // Returns true as soon as one row is enabled. With no rows, or with only disabled
            // rows, it returns false.
            bool result = false;
            if (ChildViewModels != null)
            {
                if (ChildViewModels?.Count > 0)
                {
                    foreach (var limit in ChildViewModels)
                    {
                        var analogLimitModel = limit as AnalogLimitViewModel;
                        if (analogLimitModel.Enable == true)
                        {
                            result = true;
                            return result;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fills in an empty description for the two built-in names: "MoreThan" gets 大于 (greater
        /// than) and "LessThan" gets 小于 (less than). A description that is already set, any other
        /// name, or a null item is left unchanged.
        /// </summary>
        private void GetInitDescription(AnalogCalculatorRuleItem analogCalculator)
        {
            if (analogCalculator != null)
            {
                if (!string.IsNullOrEmpty(analogCalculator.Description))
                {
                    return;
                }
                if (analogCalculator.Name == "MoreThan")
                {
                    analogCalculator.Description = "大于";
                }
                else if (analogCalculator.Name == "LessThan")
                {
                    analogCalculator.Description = "小于";
                }
            }
        }

        /// <summary>
        /// 导入方法
        /// </summary>
        /// <param name="fileName">导入的文件名</param>
        /// <param name="error">导出信息</param>
        /// <returns>导入成功失败</returns>
        public override bool Import(string fileName, out string error)
        {
            bool success = true;
            error = "";
            try
            {
                // The current rows are copied first so they can be put back if the file yields no
                // rows.
                ObservableCollection<BaseViewModel> baseViewModels = new ObservableCollection<BaseViewModel>();
                if (ChildViewModels.Count > 0)
                {
                    foreach (var item in ChildViewModels)
                    {
                        baseViewModels.Add(item);
                    }
                }
                // Clear keeps the system rows and drops the user rows before the file is read.
                Clear();
                // datas表示从Excell导入所有数据
                List<AnalogLimitViewModel> datas = ImportAndExportHelper.Import<AnalogLimitViewModel>(fileName, ColumnInfos, out error);
                // If the file gives no rows, the copied rows are added back and false is returned,
                // with error as the helper set it.
                if (datas == null || datas.Count <= 0)
                {
                    if (baseViewModels.Count > 0)
                    {
                        foreach (var item in baseViewModels)
                        {
                            AddChild(item);
                        }
                    }
                    return false;
                }
                // Holds the names already used by rows from this file; duplicates are checked only
                // within the import.
                Hashtable TempNames = new Hashtable(); // 用于存储数据集中所有数据
                // The grid is cleared again, leaving only the system rows before the imported rows
                // are added.
                Clear();
                foreach (AnalogLimitViewModel item in datas)
                {
                    item.IsSysRuleEdit = true;
                    // A repeated name gets a Repeat suffix with the first number
                    // CheckExistSameName accepts. For example, a second "Tank" becomes
                    // "TankRepeat1", or "TankRepeat2" if that name is also taken.
                    if (TempNames.Contains(item.Name)) // 判断导入文件是否已经存在相同名称
                    {
                        int i = 1;
                        string TempName = item.Name + "Repeat" + i;
                        while (CheckExistSameName(TempNames, TempName))
                        {
                            i++;
                            TempName = item.Name + "Repeat" + i;
                        }
                        item.Name = TempName;
                    }
                    // FirstLoad is cleared and the final name is recorded before the row joins the
                    // grid, so later duplicates see it.
                    item.FirstLoad = false;
                    TempNames.Add(item.Name, item.Name);
                    AddChild(item);
                }
                // The success text, with the number of rows read from the file, is appended to any
                // message the helper already put in error.
                error = error + " 导入成功（共" + datas?.Count + "行）！";
            }
            catch (Exception)
            {
                throw;
            }
            return success;
        }
        /// <summary>
        /// 导出方法
        /// </summary>
        /// <param name="fileName">导出的文件名</param>
        /// <param name="error">导出信息</param>
        /// <returns>导出成功失败</returns>
        public override bool Export(string fileName, out string error)
        {
            try
            {
                error = "";
                // Only the last row is checked: when it is a system rule, export stops with a
                // message and returns false.
                AnalogLimitViewModel model = ChildViewModels.LastOrDefault() as AnalogLimitViewModel;
                if (model != null && model.IsSysRule)
                {
                    error = "表中只有系统数据校验，不允许导出！";
                    return false;
                }
                try
                {
                    //因为导出了所有的，所以先copy一份，然后把系统规则排除掉
                    List<BaseViewModel> copysViewModels = ChildViewModels.ToList();
                    // Rows are removed from the copy while the original collection is iterated, so
                    // the grid keeps its system rows and only user rows are written.
                    foreach (AnalogLimitViewModel item in ChildViewModels)
                    {
                        if (item.IsSysRule)
                        {
                            copysViewModels.Remove(item);
                        }
                    }
                    // Returns the helper's result, and the helper's message replaces error.
                    return ImportAndExportHelper.Export(fileName, copysViewModels, ColumnInfos, out error);
                }
                catch (Exception)
                {

                    throw;
                }
            }
            catch (Exception)
            {

                throw;
            }
        }
        /// <summary>
        /// 获取默认导出文件名称
        /// </summary>
        /// <returns>文件名</returns>
        public override string GetDefaultExportFileName()
        {
            // Produces "AnalogLimit." followed by today's date as year-month-day; no file
            // extension is added here.
            return "AnalogLimit" + "." + DateTime.Now.Date.ToString("yyy-MM-dd");
        }

        /// <summary>
        /// 清空子界面所有数据
        /// </summary>
        /// <returns></returns>
        public override bool Clear()
        {
            try
            {
                // System rows are collected first, then all rows are cleared and the system rows
                // are added back. After Clear only system rows remain, in their previous order.
                List<BaseViewModel> sysViewModels = new List<BaseViewModel>();
                foreach (BaseViewModel viewModel in ChildViewModels)
                {
                    AnalogLimitViewModel model = viewModel as AnalogLimitViewModel;
                    if (model != null && model.IsSysRule)
                    {
                        sysViewModels.Add(viewModel);
                    }
                }

                ClearChilds();
                foreach (var item in sysViewModels)
                {
                    AddChild(item);
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
        #region 导入导出
        /// <summary>
        /// 获取导入导出配置文件
        /// </summary>
        /// <returns></returns>
        private List<ColumnInfo> GetImportAndExportColumnInfos()
        {
            // Four columns map view model properties to sheet headers: Enable (是否启用, required,
            // converted with BoolConvert), Name (类型, required), LimitValue (限值) and Description
            // (描述).
            List<ColumnInfo> list = new List<ColumnInfo>();
            list.Add(ImportOrExportHelp.GetColumnInfo("Enable", "是否启用", new NotNullRule(), new BoolConvert()));
            list.Add(ImportOrExportHelp.GetColumnInfo("Name", "类型", new NotNullRule()));
            list.Add(ImportOrExportHelp.GetColumnInfo("LimitValue", "限值"));
            list.Add(ImportOrExportHelp.GetColumnInfo("Description", "描述"));

            if (list?.Count > 0)
            {
                // The first column's ModelConstructParameters is set to this and null, the same
                // (parent, rule item) argument shape this class passes to AnalogLimitViewModel in
                // Add.
                list[0].ModelConstructParameters = new object[] { this, null };
            }
            return list;
        }

        /// <summary>
        /// 查询是否具有相同名称
        /// </summary>
        /// <param name="conditionViewModels"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private AnalogLimitViewModel GetIOTagViewModelWithName(ObservableCollection<AnalogLimitViewModel> conditionViewModels, string name)
        {
            // Returns the first row whose Name equals name exactly. It returns null for a null or
            // empty list, or when no row matches.
            AnalogLimitViewModel viewModel = null;
            if (conditionViewModels?.Count > 0)
            {
                foreach (AnalogLimitViewModel condition in conditionViewModels)
                {
                    if (condition.Name == name)
                    {
                        viewModel = condition;
                        break;
                    }
                }
            }
            return viewModel;
        }
        #endregion

        #region NameId赋值给传入的ViewModel
        /// <summary>
        /// Builds a separate copy. Given null, the constructor starts from a new empty
        /// AnalogLimitRule, so the copy has no rows of its own. Each row is then cloned and added
        /// with Name and LimitValue copied again from the source row, while IsSave and
        /// AlarmRuleType keep their defaults.
        /// </summary>
        public IRuleItemViewModel Clone()
        {
            AnalogLimitDatagridViewModel destViewModel = new AnalogLimitDatagridViewModel(null);
            destViewModel.Name = Name;
            // 拷贝模拟量限值设置规则子界面
            foreach (var limitItem in ChildViewModels)
            {
                AnalogLimitViewModel _childViewModel = (limitItem as AnalogLimitViewModel).Clone();
                // Parent is cleared so the clone is not tied to this grid before it is added to
                // the copy.
                _childViewModel.Parent = null;
                _childViewModel.Name = limitItem.Name;
                _childViewModel.LimitValue = (limitItem as AnalogLimitViewModel).LimitValue;
                destViewModel.AddChild(_childViewModel);
            }
            return destViewModel;
        }

        #endregion

        public override void Dispose()
        {
        }
    }
}
