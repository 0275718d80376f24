/*
 * Edits the list of string preset alarm items that belong to one StringPresetRule, with one
 * StringPresetViewModel row per StringCalculatorRuleItem. LoadModel turns the rule's child items
 * into rows, and SaveModel rebuilds the rule's child list from the rows, each row writing its own
 * model first. Add, Import and Clone create rows with this grid as parent, so a row's Name setter
 * can check for duplicates and report renames back here. Import and Export go through the shared
 * ImportAndExportHelper using the lazily built ColumnInfos. Rows hold references to the rule item
 * objects, so saving places those same instances into the rule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel
{
    /// <summary>
    /// 逻辑规则树DataGrid的绑定数据类
    /// </summary>
    public class StringPresetDataGridViewModel : CustomDataGridViewModel, IRuleItemViewModel
    {
        /// <summary>
        /// 逻辑条件规则
        /// </summary>
        public IAlarmRule AlarmRule { get; set; } = null;

        /// <summary>
        /// 规则类型
        /// </summary>
        public AlarmRuleType AlarmRuleType { get; set; } = AlarmRuleType.StringPresetRule;

        /// <summary>
        /// 导入导出列
        /// </summary>
        private List<ColumnInfo> _columnInfos;

        /// <summary>
        /// 是否Model映射
        /// </summary>
        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// 是否保存
        /// </summary>
        public bool IsSave { get; set; } = true;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="alarmRule"></param>
        public StringPresetDataGridViewModel(IAlarmRule alarmRule)
        {
            // A null rule gets a fresh empty StringPresetRule, so Model and AlarmRule are never
            // null after construction and both refer to the same instance.
            if (alarmRule == null)
            {
                alarmRule = new StringPresetRule();
            }
            Model = alarmRule;

            AlarmRule = alarmRule;
            // The toolbar buttons for batch add, insert and save are hidden; rows are added only
            // through Add or Import.
            HiddenToolBatchAddButton = true;
            HiddenToolInsetButton = true;
            HiddenToolSaveButton = true;
            // This calls the base implementation explicitly, not the LoadModel override below.
            base.LoadModel();
        }

        /// <summary>
        /// 清空
        /// </summary>
        /// <returns></returns>
        public override bool Clear()
        {
            // Removes all rows and marks the grid modified so the change is saved; any exception
            // is rethrown unchanged.
            try
            {
                ClearChilds();
                IsModify = true;
                return true;
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// 加载模型数据
        /// </summary>
        public override void LoadModel()
        {
            // Without a rule there is nothing to show, so no rows are built.
            if (AlarmRule == null)
            {
                return;
            }
            Name = AlarmRule.Name;
            if (AlarmRule.AlarmRuleType == AlarmRuleType.StringPresetRule)
            {
                // Only a StringPresetRule with at least one child produces rows. A child that is
                // not a StringCalculatorRuleItem casts to null, and the row constructor then
                // substitutes a fresh empty item.
                if (AlarmRule.ChildRules?.Count > 0)
                {
                    foreach (var item in (AlarmRule as StringPresetRule).ChildRules)
                    {
                        StringCalculatorRuleItem stringCalculatorRuleItem = item as StringCalculatorRuleItem;
                        StringPresetViewModel stringPresetViewModel = new StringPresetViewModel(this, stringCalculatorRuleItem);
                        base.AddChild(stringPresetViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// 保存模型数据
        /// </summary>
        public override void SaveModel()
        {
            // Clearing first means that saving with no rows leaves the rule with an empty child
            // list rather than stale items.
            try
            {
                StringPresetRule stringPresetRule = AlarmRule as StringPresetRule;
                stringPresetRule.ChildRules.Clear();
                if (ChildViewModels == null || ChildViewModels.Count <= 0)
                {
                    return;
                }
                foreach (var item in ChildViewModels)
                {
                    // Each row writes its properties back into its own model before that model is
                    // taken, so the rule receives current values.
                    item.SaveModel(); //将Model里面的数据回写
                    StringCalculatorRuleItem stringCalculatorRuleItem = item.Model as StringCalculatorRuleItem;
                    stringCalculatorRuleItem.IsSysRule = false;
                    // When IsSave is false the items are still stored, but disabled.
                    if (IsSave == false)
                    {
                        stringCalculatorRuleItem.Enable = false;
                    }
                    stringPresetRule.ChildRules.Add(stringCalculatorRuleItem);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so ChildRules may then hold only the items
                // added before the failure.
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// 导入导出列
        /// </summary>
        public List<ColumnInfo> ColumnInfos
        {
            get
            {
                // The column list is built on the first read and cached; a later set replaces the
                // cache.
                return _columnInfos ?? (_columnInfos = GetImportAndExportColumnInfos());
            }
            set
            {
                if (value != _columnInfos)
                {
                    _columnInfos = value;
                }
            }
        }
        /// <summary>
        /// 获取导入导出列
        /// </summary>
        /// <returns></returns>
        private List<ColumnInfo> GetImportAndExportColumnInfos()
        {
            // The six columns map row properties to sheet headers. Enable and Name must not be
            // empty, Enable goes through BoolConvert, and AlarmLevel is validated and converted
            // between its integer value and the enum text.
            List<ColumnInfo> columnInfos = new List<ColumnInfo>();
            //基本信息
            columnInfos.Add(ImportOrExportHelp.GetColumnInfo("Enable", "是否启用", new NotNullRule(), new BoolConvert()));
            columnInfos.Add(ImportOrExportHelp.GetColumnInfo("Name", "类型", new NotNullRule(), null));
            columnInfos.Add(ImportOrExportHelp.GetColumnInfo("LimitValue", "限值", null, null));
            columnInfos.Add(ImportOrExportHelp.GetColumnInfo("AlarmLevel", "级别", new AlarmLevelRule(), new IntAndStringEnumConverter<AlarmLevel>()));
            columnInfos.Add(ImportOrExportHelp.GetColumnInfo("AlarmContent", "报警内容", null, null));
            columnInfos.Add(ImportOrExportHelp.GetColumnInfo("Description", "描述", null, null));
            if (columnInfos?.Count > 0)
            {
                var columnInfo = columnInfos[0];
                // These arguments match the row constructor (parent, rule item): rows built with
                // them get this grid as parent, and the null makes the constructor create a fresh
                // StringCalculatorRuleItem.
                columnInfo.ModelConstructParameters = new object[] { this, null };
            }

            return columnInfos;
        }

        /// <summary>
        /// 获取导入导出设置基本项
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="displayName"></param>
        /// <param name="rule"></param>
        /// <param name="excelConverter"></param>
        /// <returns></returns>
        private ColumnInfo GetColumnInfo(string propertyName, string displayName, IRule rule = null, IExcelConverter excelConverter = null)
        {
            // Builds one column description from a property name, a header text, and an optional
            // validation rule and converter.
            ColumnInfo columnInfo = new ColumnInfo(propertyName, displayName)
            {
                Rule = rule,
                Converter = excelConverter
            };
            return columnInfo;
        }

        /// <summary>
        /// 添加
        /// </summary>
        /// <returns></returns>
        public override bool Add()
        {
            // With a selected row, the new row copies it; otherwise a default row is created.
            // Either way the method reports true, even when an exception was logged.
            try
            {
                StringCalculatorRuleItem stringCalculatorRuleItem = new StringCalculatorRuleItem();
                StringPresetViewModel stringPresetViewModel = new StringPresetViewModel(this, stringCalculatorRuleItem);
                StringPresetViewModel selectRow = SelectedRow as StringPresetViewModel;
                if (selectRow != null)
                {
                    #region 复制添加
                    //将选中的IO变量克隆一份
                    stringPresetViewModel = selectRow.Clone();
                    //设置为首次加载，防止修改上下层绑定的变量为旧变量
                    stringPresetViewModel.FirstLoad = true;
                    // The copy's name comes from the selected row's name through the base name
                    // helpers, with the number taken from the current maximum plus one.
                    string name = GetIOTagFrontName(selectRow.Name);
                    stringPresetViewModel.Name = GetNewName(name, GetMaxNum(name) + 1);
                    stringPresetViewModel.FirstLoad = false;

                    //添加到选中行下面
                    AddChild(stringPresetViewModel);
                    #endregion
                }
                else
                {
                    #region 单行添加
                    // A default row is named PresetType1, enabled, and given the standard
                    // description. If that name already exists, the Name setter rejects it.
                    string name = "PresetType1";
                    StringPresetViewModel conditionViewModel = new StringPresetViewModel(this, stringCalculatorRuleItem) { Name = name };
                    conditionViewModel.Enable = true;
                    conditionViewModel.Description = "字符串自定义定制报警";
                    AddChild(conditionViewModel);
                    #endregion
                }

            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
            return true;
        }

        /// <summary>
        /// 移除
        /// </summary>
        /// <param name="selectedBaseViewModel"></param>
        /// <returns></returns>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                // A null selection removes nothing and reports false.
                if (selectedBaseViewModel == null)
                {
                    return false;
                }
                RemoveChild(selectedBaseViewModel, true);
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool Import(string fileName, out string error)
        {
            // The current rows are kept aside first so they can be restored when the file yields
            // no rows.
            error = "";
            ObservableCollection<BaseViewModel> baseViewModesls;
            try
            {
                baseViewModesls = new ObservableCollection<BaseViewModel>();
                if (ChildViewModels.Count > 0)
                {
                    foreach (var ViewModel in ChildViewModels)
                    {
                        baseViewModesls.Add(ViewModel);
                    }
                }
                // Clear marks the grid modified even on paths where the old rows are put back
                // afterwards.
                Clear();
                var viewModels = ImportAndExportHelper.Import<StringPresetViewModel>(fileName, ColumnInfos, out error);
                // A null or empty import puts the previous rows back in their old order and
                // returns false, leaving the error text from the helper.
                if (viewModels == null || viewModels.Count <= 0)
                {
                    if (baseViewModesls.Count > 0)
                    {
                        foreach (var ViewModel in baseViewModesls)
                        {
                            AddChild(ViewModel);
                        }
                    }
                    return false;
                }
                Hashtable ht = new Hashtable();
                // Clear runs again so only the imported rows remain.
                Clear();
                foreach (var baseModel in viewModels)
                {
                    //判断是否有重名的
                    if (ht.Contains(baseModel.Name))
                    {
                        // Repeated names get "Repeat" plus a counter that rises until the
                        // candidate is free. For example, a second row named A becomes ARepeat1,
                        // or ARepeat2 if ARepeat1 is already taken.
                        int i = 1;
                        string repeatName = baseModel.Name + "Repeat" + i;
                        while (CheckExistSameName(ht, repeatName))
                        {
                            i++;
                            repeatName = baseModel.Name + "Repeat" + i;
                        }
                        baseModel.Name = repeatName;
                    }
                    // FirstLoad is cleared only after any renaming, so renames during import do
                    // not go through the parent's rename handler.
                    baseModel.FirstLoad = false;
                    ht.Add(baseModel.Name, baseModel.Name);

                    AddChild(baseModel);
                }
                // The success note is appended to whatever text the import helper put in error and
                // reports the number of rows imported.
                error += " 导入成功（共" + viewModels?.Count + "行）！";
            }
            catch (Exception)
            {
                throw;
            }
            return true;
        }

        /// <summary>
        /// 导出
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool Export(string fileName, out string error)
        {
            try
            {
                // Exports every current row using the same column layout as import, so an exported
                // file can be imported again.
                return ImportAndExportHelper.Export(fileName, ChildViewModels, ColumnInfos, out error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 获取默认导出名字
        /// </summary>
        /// <returns></returns>
        public override string GetDefaultExportFileName()
        {
            // The default file name is "StringPreset." followed by the current date in the given
            // format pattern.
            return "StringPreset." + DateTime.Now.Date.ToString("yyy-MM-dd");
        }

        /// <summary>
        /// 通过名字检找Variable
        /// </summary>
        /// <param name="conditionViewModels"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private StringPresetViewModel GetIOTagViewModelWithName(ObservableCollection<StringPresetViewModel> conditionViewModels, string name)
        {
            // Returns the first row whose Name equals name, or null for a null or empty collection
            // or when nothing matches.
            StringPresetViewModel conditionViewModel = null;
            if (conditionViewModels?.Count > 0)
            {
                foreach (var xmodel in conditionViewModels)
                {
                    if (xmodel.Name == name)
                    {
                        conditionViewModel = xmodel;
                        break;
                    }
                }
            }
            return conditionViewModel;
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns>克隆的实例</returns>
        public IRuleItemViewModel Clone()
        {
            // Passing null gives the copy its own new StringPresetRule, so the copy shares no rule
            // object with this grid.
            StringPresetDataGridViewModel stringPresetDataGridViewModel = new StringPresetDataGridViewModel(null);
            stringPresetDataGridViewModel.Name = Name;
            foreach (StringPresetViewModel item in ChildViewModels)
            {
                StringPresetViewModel copyItem = (item as StringPresetViewModel).Clone();
                // Parent is cleared before Name is set, so the setter's duplicate check does not
                // run against this grid, which already holds that name.
                copyItem.Parent = null;
                copyItem.Name = item.Name;
                // Name and LimitValue are copied here because the row's own Clone leaves them out.
                copyItem.LimitValue = (item as StringPresetViewModel).LimitValue;
                stringPresetDataGridViewModel.AddChild(copyItem);
            }

            return stringPresetDataGridViewModel;
        }

        /// <summary>
        /// 释放
        /// </summary>
        public override void Dispose()
        {

        }
    }
}
