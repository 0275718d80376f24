/*
 * Edits a string preset rule as a grid. Each row is a StringPresetViewModel that wraps one
 * StringCalculatorRuleItem from the rule's ChildRules. The constructor calls LoadModel, which
 * turns the rule's child items into rows. SaveModel rebuilds ChildRules from the rows, so edits
 * reach the rule only when it is called. Add, Remove, Clear and Import change only the rows.
 * Import and Export go through ImportAndExportHelper, using the lazily built ColumnInfos list.
 * Import gives duplicate names a "Repeat" suffix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.DataCheck.Interface;
using ZALVIRIO.SCADA.DataCheck.Rules;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.Helper;
using Microsoft.Win32;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel
{
    /// <summary>
    /// 字符串预设值列表ViewModel
    /// </summary>
    public class StringPresetDataGridViewModel : CustomDataGridViewModel, IRuleItemViewModel
    {
        #region 属性参数

        /// <summary>
        /// Cache behind ColumnInfos. It stays null until the getter first builds it.
        /// </summary>
        private List<ColumnInfo> _columnInfos;

        /// <summary>
        /// Holds the same object as Model once the constructor has run. LoadModel and SaveModel
        /// read and write the rule through it.
        /// </summary>
        public IDataCheckRule DataCheckRule { get; set; } = null;
        public RuleType AlarmRuleType { get; set; } = RuleType.StringPresetRule;


        protected override bool IsModelMap { get; set; } = true;

        /// <summary>
        /// When false, SaveModel sets Enable to false on every item it writes back, so the saved
        /// rule holds only disabled items.
        /// </summary>
        public bool IsSave { get; set; } = true;
        #endregion

        public StringPresetDataGridViewModel(IDataCheckRule alarmRule)
        {
            // A null rule is replaced with an empty StringPresetRule, so LoadModel and SaveModel
            // always have a rule to work on.
            if (alarmRule == null)
            {
                alarmRule = new StringPresetRule();
            }

            Model = alarmRule;
            DataCheckRule = alarmRule;

            // Batch-add, insert and save toolbar buttons are hidden. Rows come from Add, Import,
            // or the rule passed in.
            HiddenToolBatchAddButton = true;
            HiddenToolInsetButton = true;
            HiddenToolSaveButton = true;
            // Must run after DataCheckRule is assigned; otherwise LoadModel returns early and no
            // rows are built.
            LoadModel();

        }

        /// <summary>
        /// 清理数据
        /// </summary>
        /// <returns></returns>
        public override bool Clear()
        {
            try
            {
                Boolean bolRes = true;
                // Removes all rows and flags the grid as modified. The rule's ChildRules stay
                // untouched until SaveModel runs, and the method returns true.
                this.ClearChilds();
                IsModify = true;
                return bolRes;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void LoadModel()
        {
            if (DataCheckRule == null)
            {
                return;
            }
            this.Name = DataCheckRule.Name;


            // Rows are built only for a StringPresetRule. A rule of any other type leaves the grid
            // empty apart from its name.
            if (DataCheckRule.RuleType == RuleType.StringPresetRule)
            {
                if (DataCheckRule.ChildRules?.Count > 0)
                {
                    foreach (IRuleItem item in (DataCheckRule as StringPresetRule).ChildRules)
                    {
                        // An item that is not a StringCalculatorRuleItem casts to null. The row
                        // constructor then replaces it with a fresh item instead of failing.
                        StringCalculatorRuleItem ruleItem = item as StringCalculatorRuleItem;
                        StringPresetViewModel presetViewModel = new StringPresetViewModel(this, ruleItem);

                        this.AddChild(presetViewModel);
                    }
                }
            }


        }

        public override void SaveModel()
        {
            try
            {
                var temStringPresetRule = DataCheckRule as StringPresetRule;

                // ChildRules is emptied before the early return, so saving a grid with no rows
                // leaves the rule with no items.
                temStringPresetRule.ChildRules.Clear();
                if (ChildViewModels == null || ChildViewModels.Count <= 0)
                {
                    return;
                }

                foreach (BaseViewModel item in this.ChildViewModels)
                {
                    // Each row first copies its fields into its own item, and that item is then
                    // appended. ChildRules therefore ends up in row order.
                    item.SaveModel();
                    StringCalculatorRuleItem itemrule = item.Model as StringCalculatorRuleItem;
                    // Every saved item is marked as a non-system rule.
                    itemrule.IsSysRule = false;
                    if (!IsSave)
                    {
                        itemrule.Enable = false;
                    }
                    temStringPresetRule.ChildRules.Add(itemrule);
                }


            }
            catch (Exception ex)
            {

                // Exceptions are logged and not rethrown, so a failed save can leave ChildRules
                // only partly rebuilt.
                Common.Log.Logger.Exception(ex);

            }




        }

        /// <summary>
        /// 列信息
        /// </summary>
        public List<ColumnInfo> ColumnInfos
        {
            get
            {
                if (_columnInfos == null)
                {
                    // Built on first read and reused afterwards. Import and Export share the same
                    // column list.
                    _columnInfos = GetImportAndExportColumnInfos();
                }

                return _columnInfos;
            }
            set
            {
                if (value != _columnInfos)
                {
                    _columnInfos = value;
                }
            }

        }

        private List<ColumnInfo> GetImportAndExportColumnInfos()
        {
            List<ColumnInfo> ColumnInfos = new List<ColumnInfo>();
            // Columns in order: Enable ("是否启用", not null, bool converter), Name ("类型", not null),
            // LimitValue ("限值") and Description ("描述").
            ColumnInfos.Add(ImportOrExportHelp.GetColumnInfo(nameof(StringCalculatorRuleItem.Enable), "是否启用", NoNullRule: new NotNullRule(),InnerConvert: new BoolConvert()));
            ColumnInfos.Add(ImportOrExportHelp.GetColumnInfo(nameof(StringCalculatorRuleItem.Name), "类型", NoNullRule: new NotNullRule()));
            ColumnInfos.Add(ImportOrExportHelp.GetColumnInfo(nameof(StringCalculatorRuleItem.LimitValue), "限值"));
            ColumnInfos.Add(ImportOrExportHelp.GetColumnInfo(nameof(StringCalculatorRuleItem.Description), "描述"));
            if (ColumnInfos?.Count > 0)
            {
                // The two values match the StringPresetViewModel constructor (parent, rule item):
                // this grid and a null item, which the constructor replaces with a new
                // StringCalculatorRuleItem.
                ColumnInfos[0].ModelConstructParameters = new object[2] { this, null };
            }

            return ColumnInfos;
        }

        private ColumnInfo GetColumnInfo(string propertyName, string displayName, IRule rule = null, IExcelConverter converter = null)
        {
            // Builds a ColumnInfo with an optional validation rule and an optional Excel
            // converter.
            return new ColumnInfo(propertyName, displayName)
            {
                Rule = rule,
                Converter = converter,
            };
        }

        public override bool Add()
        {
            try
            {
                StringCalculatorRuleItem stringCalculatorRuleItem = new StringCalculatorRuleItem();
                StringPresetViewModel presetViewModel = new StringPresetViewModel(this, stringCalculatorRuleItem);
                // With a row selected, the new row is a clone of it (Enable and Description
                // copied) with a generated name. With nothing selected, a default row is added.
                StringPresetViewModel tempTypeViewModel = SelectedRow as StringPresetViewModel;
                if (tempTypeViewModel != null)
                {
                    presetViewModel = tempTypeViewModel.Clone();
                    // FirstLoad stays true while the name is assigned, so the Name setter does not
                    // treat this as renaming an existing row.
                    presetViewModel.FirstLoad = true;
                    string name = GetIOTagFrontName(tempTypeViewModel.Name);
                    // The new name is built from the selected row's name through
                    // GetIOTagFrontName, GetMaxNum and GetNewName.
                    presetViewModel.Name = GetNewName(name, GetMaxNum(name) + 1);
                    presetViewModel.FirstLoad = false;

                    AddChild(presetViewModel);
                }
                else
                {
                    string TypeName = "PresetType1";


                    StringPresetViewModel tempStringCalculatorViewModels_1 = new StringPresetViewModel(this, stringCalculatorRuleItem);
                    // If CheckExistSameName reports "PresetType1" as taken, the Name setter
                    // ignores this assignment and the row keeps the name LoadModel gave it.
                    tempStringCalculatorViewModels_1.Name = TypeName;
                    tempStringCalculatorViewModels_1.Enable = true;
                    tempStringCalculatorViewModels_1.Description = "字符串自定义定制数据校验";
                    

                    this.AddChild(tempStringCalculatorViewModels_1);


                }

            }
            catch (Exception ex)
            {
                Common.Log.Logger.Exception(ex);
            }
            // Returns true even after a logged exception.
            return true;
        }

        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                Boolean bolRes = true;
                // A null selection returns false and removes nothing.
                if (selectedBaseViewModel == null)
                {
                    return bolRes = false;
                }

                RemoveChild(selectedBaseViewModel, true);
                return bolRes;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region 导入
        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public override bool Import(string fileName, out string error)
        {

            error = string.Empty;
            try
            {
                //创建临时对象
                var oldChildViewModels = new ObservableCollection<BaseViewModel>();
                // The current rows are copied aside so they can be put back if the import yields
                // nothing.
                if (ChildViewModels.Count > 0)
                {//备份一下
                    foreach (var childPeo in ChildViewModels)
                    {
                        oldChildViewModels.Add(childPeo);
                    }
                }

                //清空原有的
                this.Clear();

                List<StringPresetViewModel> CtnNetConfigViewModels = ImportAndExportHelper.Import<StringPresetViewModel>(fileName, ColumnInfos, out error);

                // A null or empty result restores the backed-up rows and returns false. The
                // helper's error text is passed on through error.
                if (CtnNetConfigViewModels == null || CtnNetConfigViewModels.Count <= 0)
                {
                    if (oldChildViewModels.Count > 0)
                    {
                        foreach (var childPeo in oldChildViewModels)
                        {
                            AddChild(childPeo);
                        }
                    }
                    return false;
                }

                // Tracks the names already added in this import. Hashtable.Add throws on a
                // duplicate key, so a repeated name must be changed before it is added.
                Hashtable hashTable = new Hashtable();
                this.Clear();
                foreach (var item in CtnNetConfigViewModels)
                {

                    if (hashTable.Contains(item.Name))
                    {
                        // A repeated name gets "Repeat" plus a counter. A second "A" becomes
                        // "ARepeat1", or "ARepeat2" if CheckExistSameName reports "ARepeat1" as
                        // taken.
                        int temI = 1;
                        var tempNames = item.Name + "Repeat" + temI;
                        while (CheckExistSameName(hashTable, tempNames))
                        {
                            temI++;
                            tempNames = item.Name + "Repeat" + temI;
                        }

                        item.Name = tempNames;

                    }
                    // Imported rows leave first-load mode, so later renames go through
                    // ModifyTagNameHandler and mark the row modified.
                    item.FirstLoad = false;

                    hashTable.Add(item.Name, item.Name);
                    AddChild(item);
                }

                // The success note is appended to any text the helper already put in error,
                // together with the number of imported rows.
                error = error + " 导入成功（共" + CtnNetConfigViewModels?.Count + "行）！";
                //返回成功
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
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
                //返回成功
                return ImportAndExportHelper.Export<BaseViewModel>(fileName, ChildViewModels, ColumnInfos, out error);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override string GetDefaultExportFileName()
        {
            // The default export name is "StringPreset." followed by the current date in the
            // format shown.
            return "StringPreset." + DateTime.Now.Date.ToString("yyy-MM-dd");
        }

        private StringPresetViewModel GetIOTagViewModelWithName(ObservableCollection<StringPresetViewModel> conditionViewModels, string name)
        {
            StringPresetViewModel tempIoTagAddress = null;

            // Linear search that returns the first row whose Name equals name. It returns null
            // when nothing matches or the collection is null or empty.
            if (conditionViewModels?.Count > 0)
            {
                foreach (var item in conditionViewModels)
                {
                    if (item.Name == name)
                    {
                        tempIoTagAddress = item;
                        break;
                    }
                }
            }

            return tempIoTagAddress;
        }


        #endregion

        public IRuleItemViewModel Clone()
        {
            // The copy starts from a new, empty StringPresetRule, so it shares no rule object with
            // this grid.
            StringPresetDataGridViewModel temNumberEqualsRuleDataGridViewModels = new StringPresetDataGridViewModel(null);
            temNumberEqualsRuleDataGridViewModels.Name = this.Name;
            foreach (BaseViewModel item in this.ChildViewModels)
            {
                StringPresetViewModel temCtnNetConfigViewModel = (item as StringPresetViewModel).Clone();
                // Each row clone keeps this grid as its parent. Clearing Parent makes the Name
                // setter skip the duplicate-name check against this grid, where item.Name already
                // exists.
                temCtnNetConfigViewModel.Parent = null;
                temCtnNetConfigViewModel.Name = item.Name;
                // Name and LimitValue are copied here because the row's Clone copies only Enable
                // and Description.
                temCtnNetConfigViewModel.LimitValue = (item as StringPresetViewModel).LimitValue;

                temNumberEqualsRuleDataGridViewModels.AddChild(temCtnNetConfigViewModel);
            }

            return temNumberEqualsRuleDataGridViewModels;

        }

        public override void Dispose()
        {
        }
    }
}
