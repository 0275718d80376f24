/*
 * Edits an analog limit alarm rule as a grid of limit rows: LoadModel turns each child rule item
 * of the AnalogLimitRule into an AnalogLimitViewModel row, and SaveModel rebuilds the rule's child
 * list from the rows. Add, Remove, Clear, Import and Export work on those rows but keep system
 * rows (IsSysRule) in place, and Export leaves them out of the file. IsEndit records whether any
 * row is enabled and is recomputed after adding a copied row and after removal. Two validators at
 * the end check the enum columns of the import sheet.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.Alarm.Interface;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel
{
    public class AnalogLimitDatagridViewModel : CustomDataGridViewModel, IRuleItemViewModel
    {
        /// <summary>
        /// Set to true by LoadModel when any loaded item is enabled, but never reset to false
        /// there; Add and Remove refresh it through JudegAnalogLimitEdit, and Import copies it into
        /// each imported row's IsSysRuleEdit.
        /// </summary>
        private bool _IsEndit = false;
        public bool IsEndit
        {
            get {
                return _IsEndit;
            }
            set {
                if (value != _IsEndit)
                {
                    _IsEndit = value;
                    OnPropertyChanged("IsEndit");
                }
            }
        }

        private double _DeadBand = 0;
        [DisplayName("死区")]
        [Range(0, double.MaxValue)]
        public double DeadBand
        {
            get { return _DeadBand; }
            set
            {
                // Negative values are dropped without notice: setting -1 while the value is 5
                // leaves 5 and raises no change event, so a bound control may keep showing -1.
                if (value != _DeadBand)
                {
                    if (value < 0)
                        return;
                    _DeadBand = value;
                    OnPropertyChanged("DeadBand");
                }
            }
        }

        private int _DelayInterval = 0;
        [DisplayName("延迟(秒)")]
        [Range(0, double.MaxValue)]
        public int DelayInterval
        {
            get { return this._DelayInterval; }
            set
            {
                // Same rule as DeadBand: a negative delay is ignored and the old value stays.
                if (value != this._DelayInterval)
                {
                    if (value < 0)
                    {
                        return;
                    }
                    this._DelayInterval = value;
                    this.OnPropertyChanged("DelayInterval");
                }
            }
        }

        /// <summary>
        /// The constructor also assigns this object to Model; SaveModel casts it to
        /// AnalogLimitRule, so it must be of that class when saving.
        /// </summary>
        public IAlarmRule AlarmRule { get; set; }

        /// <summary>
        /// When false, SaveModel writes every item with Enable forced to false, whatever the rows
        /// show.
        /// </summary>
        public bool IsSave { get; set; } = true;
        protected override bool IsModelMap { get; set; } = true;
        public AlarmRuleType AlarmRuleType { get; set; } = AlarmRuleType.Analog;

        private List<ColumnInfo> _columnInfos;
        public List<ColumnInfo> ColumnInfos
        {
            // Built on first read and then cached; Import and Export both use this same list of
            // columns.
            get { return _columnInfos ?? (_columnInfos = GetImportAndExportColumnInfos()); }

            set
            {
                if (value != _columnInfos)
                {
                    _columnInfos = value;
                }
            }
        }

        public AnalogLimitDatagridViewModel(IAlarmRule alarmRule)
        {
            // A null rule becomes a new empty AnalogLimitRule, so AlarmRule and Model are never
            // null after construction; LoadModel runs last, after the toolbar flags are set.
            if (alarmRule == null)
            {
                alarmRule = new AnalogLimitRule();
            }
            this.AlarmRule = alarmRule;
            this.Model = alarmRule;
            this.HiddenToolInsetButton = true;
            this.HiddenToolBatchAddButton = true;
            this.HiddenToolSaveButton = true;

            this.LoadModel();
        }

        public override void LoadModel()
        {
            // Loading only happens for an Analog rule with at least one child item; otherwise
            // DeadBand and DelayInterval keep their defaults of 0 and the grid stays empty.
            if (this.AlarmRule == null)
            {
                return;
            }
            this.Name = this.AlarmRule.Name;

            if (this.AlarmRule.AlarmRuleType == AlarmRuleType.Analog)
            {
                if (this.AlarmRule.ChildRules?.Count > 0)
                {
                    AnalogLimitRule analogLimitRule = this.AlarmRule as AnalogLimitRule;
                    this.DeadBand = analogLimitRule.DeadBand;
                    this.DelayInterval = analogLimitRule.DelayInterval;
                    foreach (var iAlarmRuleItem in analogLimitRule.ChildRules)
                    {
                        // One enabled item is enough to turn IsEndit on.
                        if (iAlarmRuleItem.Enable)
                        {
                            this.IsEndit = true;
                        }
                        var analogCalculatorRuleItem = iAlarmRuleItem as AnalogCalculatorRuleItem;
                        // Fills a default description for the four standard limit names before the
                        // row is built, so it shows in the grid.
                        GetInitDescription(analogCalculatorRuleItem);
                        AnalogLimitViewModel analogLimitViewModel = new AnalogLimitViewModel(this, analogCalculatorRuleItem);
                        // Rows built from system items get IsSysRuleEdit false, all other rows get
                        // true.
                        analogLimitViewModel.IsSysRuleEdit = !analogCalculatorRuleItem.IsSysRule;
                        this.AddChild(analogLimitViewModel);
                    }
                }
            }
        }

        public override void SaveModel()
        {
            // The rule's child list is emptied and refilled in grid order, so rows removed from
            // the grid disappear from the rule and the saved order follows the rows.
            AnalogLimitRule analogLimitRule = this.AlarmRule as AnalogLimitRule;
            analogLimitRule.DeadBand = this.DeadBand;
            analogLimitRule.DelayInterval = this.DelayInterval;
            analogLimitRule.ChildRules.Clear();
            if (this.ChildViewModels != null && this.ChildViewModels.Count > 0)
            {
                foreach (var baseViewModel in this.ChildViewModels)
                {
                    // Each row saves itself first so that its Model item holds the edited values
                    // before it is added.
                    baseViewModel.SaveModel();
                    AnalogCalculatorRuleItem analogCalculatorRuleItem = null;
                    analogCalculatorRuleItem = baseViewModel.Model as AnalogCalculatorRuleItem;//Model属性：AnalogLimitViewModel<AnalogCalculatorRuleItem>
                    if (!IsSave)//是否保存不启用报警
                    {
                        analogCalculatorRuleItem.Enable = false;
                    }
                    analogLimitRule.ChildRules.Add(analogCalculatorRuleItem);
                }
            }
        }

        public override bool Add()
        {
            // This always returns true; failures are only logged.
            try
            {
                AnalogLimitViewModel analogLimitViewModel = null;
                AnalogLimitViewModel tmpAnalogLimitViewModel = this.SelectedRow as AnalogLimitViewModel;
                // With a user row selected, the new row is a copy of it; with nothing selected or
                // a system row selected, a fresh "LimitType" item is created instead.
                if(tmpAnalogLimitViewModel != null && tmpAnalogLimitViewModel.IsSysRule == false)
                {
                    analogLimitViewModel = tmpAnalogLimitViewModel.Clone();
                    analogLimitViewModel.IsSysRule = false;
                    analogLimitViewModel.IsSysRuleEdit = true;
                    // FirstLoad is true only while the copy is renamed and is cleared again right
                    // after.
                    analogLimitViewModel.FirstLoad = true;
                    // The new name joins the prefix from GetIOTagFrontName to one more than the
                    // number GetMaxNum returns for that prefix.
                    string name = GetIOTagFrontName(tmpAnalogLimitViewModel.Name);
                    analogLimitViewModel.Name = GetNewName(name, GetMaxNum(name) + 1);
                    analogLimitViewModel.FirstLoad = false;
                    // A copied row may be disabled, so IsEndit is recomputed from all rows instead
                    // of just being set.
                    IsEndit = JudegAnalogLimitEdit();
                }
                else
                {
                    AnalogCalculatorRuleItem analogCalculatorRuleItem = new AnalogCalculatorRuleItem();
                    string name = "LimitType";
                    analogCalculatorRuleItem.IsSysRule = false;//默认为false
                    analogLimitViewModel = new AnalogLimitViewModel(this, analogCalculatorRuleItem);
                    analogLimitViewModel.IsSysRuleEdit = true;
                    analogLimitViewModel.Name = GetNewName(name, GetMaxNum(name) + 1);//analogLimitViewModel.name第一次赋值

                    analogLimitViewModel.Enable = true;
                    // A fresh row starts enabled, so IsEndit becomes true at once.
                    IsEndit = true;
                    analogLimitViewModel.Description = "限值自定义报警";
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
                Logger.Exception(ex);
            }
            return true;
        }

        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                bool isSuccess = true;
                // Returns false without change for a null selection or a system row, so system
                // rows can't be deleted here.
                if (selectedBaseViewModel == null)
                {
                    return isSuccess = false;
                }
                if ((selectedBaseViewModel as AnalogLimitViewModel).IsSysRule == true)
                {
                    return false;//默认4条不可删除
                }
                RemoveChild(selectedBaseViewModel, true);

                // After removal IsEndit is true only if some remaining row is still enabled.
                if (JudegAnalogLimitEdit() == true)
                {
                    IsEndit = true;
                }
                else
                {
                    IsEndit = false;
                }
                return isSuccess;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool JudegAnalogLimitEdit() //判断启用按钮是否被激活
        {
            // Returns true at the first enabled row; a null or empty child list gives false.
            bool IsEditIcon = false;
            if(ChildViewModels != null)
            {
                if (ChildViewModels?.Count > 0)
                {
                    foreach(var tmpAnalogLimitViewModel in ChildViewModels)
                    {
                        if((tmpAnalogLimitViewModel as AnalogLimitViewModel).Enable == true)
                        {
                            IsEditIcon = true;
                            return IsEditIcon;
                        }
                    }
                }
            }
            return IsEditIcon;
        }

        /// <summary>
        /// 初始化界面显示报警描述
        /// </summary>
        /// <param name="analogCalculator"></param>
        private void GetInitDescription(AnalogCalculatorRuleItem analogCalculator)
        {
            // Only empty descriptions are filled, and only for the names LowLow, Low, HiHi and Hi;
            // any other name keeps an empty description, and an existing one is never replaced.
            if (analogCalculator != null)
            {
                if (!string.IsNullOrEmpty(analogCalculator.Description))
                {
                    return;
                }
                if (analogCalculator.Name == "LowLow")
                {
                    analogCalculator.Description = "低低报警";
                }
                else if (analogCalculator.Name == "Low")
                {
                    analogCalculator.Description = "低报警";
                }
                else if (analogCalculator.Name == "HiHi")
                {
                    analogCalculator.Description = "高高报警";
                }
                else if (analogCalculator.Name == "Hi")
                {
                    analogCalculator.Description = "高报警";
                }
            }

        }

        //重载导入
        public override bool Import(string fileName, out string error)
        {
            // The current rows are copied first because Clear removes every row except system rows
            // before the file is read.
            bool isSuccess = true;
            error = "";
            try
            {
                var tmpObservableCollection = new System.Collections.ObjectModel.ObservableCollection<BaseViewModel>();
                if (this.ChildViewModels.Count > 0)
                {
                    foreach (var baseViewModel in this.ChildViewModels)
                    {
                        tmpObservableCollection.Add(baseViewModel);
                    }
                }
                Clear();
                List<AnalogLimitViewModel> list = ZALVIRIO.SCADA.Helper.ExcellHelper.ImportAndExportHelper.Import<AnalogLimitViewModel>(fileName, ColumnInfos, out error);
                // When the file yields no rows, every row from the copy is added back and false is
                // returned; any error text comes from the import helper.
                if (list == null || list.Count <= 0)
                {
                    if (tmpObservableCollection.Count > 0)
                    {
                        foreach (var baseViewModel in tmpObservableCollection)
                        {
                            this.AddChild(baseViewModel);
                        }
                    }
                    return false;
                }
                // nameHash holds only the names of rows imported so far, not the names of the kept
                // system rows.
                Hashtable nameHash = new Hashtable();
                Clear();
                foreach (AnalogLimitViewModel item in list)
                {
                    // Every imported row gets IsSysRuleEdit equal to the current IsEndit.
                    if (IsEndit == false)
                    {
                        item.IsSysRuleEdit = false;
                    }
                    else {
                        item.IsSysRuleEdit = true;
                    }

                    // A name already seen in this import gets a "Repeat" suffix: the second row
                    // named "Hi" tries "HiRepeat1" first, and the number goes up while
                    // CheckExistSameName reports the candidate as taken.
                    if (nameHash.Contains(item.Name))
                    {
                        int i = 1;
                        string newRuleName = item.Name + "Repeat" + i.ToString();
                        while (this.CheckExistSameName(nameHash, newRuleName))
                        {
                            i++;
                            newRuleName = item.Name + "Repeat" + i.ToString();
                        }
                        item.Name = newRuleName;
                    }
                    // Import is where an imported row's FirstLoad is cleared.
                    item.FirstLoad = false;//只在此处修改 -----初次加载完成标志位
                    nameHash.Add(item.Name, item.Name);

                    this.AddChild(item);
                }
                // On success the row count is appended to whatever text the helper left in error,
                // and true is returned.
                error += " 导入成功（共" + list?.Count + "行）！";
            }
            catch (Exception ex)
            {
                throw;
            }

            return isSuccess;
        }

        //重载导出
        public override bool Export(string fileName, out string error)
        {
            try
            {
                error = "";
                // Only the last row is checked: when it is a system row, export is refused with a
                // message and false.
                AnalogLimitViewModel tmpAnalogLimitViewModel = this.ChildViewModels.Last() as AnalogLimitViewModel;
                if (tmpAnalogLimitViewModel != null && tmpAnalogLimitViewModel.IsSysRule == true)
                {
                    error = "表中只有系统报警，不允许导出！";
                    return false;
                }
                try
                {
                    // Export uses a copy of the row list with every system row removed, so only
                    // user rows reach the file.
                    List<BaseViewModel> tmpList = this.ChildViewModels.ToList<BaseViewModel>();
                    foreach (AnalogLimitViewModel tmpAnalogLimitViewModel1 in this.ChildViewModels)
                    {
                        if (tmpAnalogLimitViewModel1.IsSysRule == true)//将系统默认的4条从导出列表中删除
                        {
                            tmpList.Remove(tmpAnalogLimitViewModel1);
                        }
                    }
                        return ImportAndExportHelper.Export(fileName, tmpList, ColumnInfos, out error);
                }
                catch (Exception ex)
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        public override string GetDefaultExportFileName()
        {
            // "yyy" pads the year to at least three digits, so a four-digit year prints in full,
            // followed by month and day.
            return "AnalogLimit." + DateTime.Now.Date.ToString("yyy-MM-dd");
        }

        public override bool Clear()
        {
            try
            {
                // System rows are collected first, then every row is cleared and only those are
                // added back in their old order, so user rows are dropped and system rows survive;
                // Import depends on this.
                List<BaseViewModel> tmpList = new List<BaseViewModel>();

                foreach (var baseViewModel in this.ChildViewModels)
                {
                    AnalogLimitViewModel tmpAnalogLimitViewModel = baseViewModel as AnalogLimitViewModel;
                    if (tmpAnalogLimitViewModel != null && tmpAnalogLimitViewModel.IsSysRule == true)//删除 除系统外所有条件
                    {
                        tmpList.Add(baseViewModel);
                        continue;
                    }
                }
                this.ClearChilds();
                
                foreach (var baseViewModel in tmpList)
                {
                    this.AddChild(baseViewModel);
                }
                return true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        private List<ColumnInfo> GetImportAndExportColumnInfos()
        {
            // Each entry maps a row property to a sheet header, with an optional validator and
            // converter; Enable and Name must not be empty, and the trigger and level columns
            // accept an enum value either as a number or as a name.
            List<ColumnInfo> columnInfos = new List<ColumnInfo>
            {
                ImportOrExportHelp.GetColumnInfo("Enable", "是否启用", new NotNullRule(), new BoolConvert()),
                ImportOrExportHelp.GetColumnInfo("Name", "类型", new NotNullRule(), null),
                ImportOrExportHelp.GetColumnInfo("LimitValue", "限值", null, null),
                ImportOrExportHelp.GetColumnInfo("CalculationType", "触发", new CalculationTypeRule(), new IntAndStringEnumConverter<CalculationType>()),
                ImportOrExportHelp.GetColumnInfo("AlarmLevel", "级别", new AlarmLevelRule(), new IntAndStringEnumConverter<AlarmLevel>()),
                ImportOrExportHelp.GetColumnInfo("AlarmContent", "报警内容", null, null),
                ImportOrExportHelp.GetColumnInfo("Description", "描述", null, null),
            };

            if (columnInfos?.Count > 0)
            {
                // The first column carries constructor arguments { this, null }, the same shape as
                // the (parent, rule item) constructor used in LoadModel.
                columnInfos[0].ModelConstructParameters = new object[] { this, null };
            }

            return columnInfos;
        }

        private AnalogLimitViewModel GetIOTagViewModelWithName(System.Collections.ObjectModel.ObservableCollection<AnalogLimitViewModel> conditionViewModels, string name)
        {
            // Linear search that returns the first row with exactly the given name, or null when
            // none matches or the collection is empty.
            AnalogLimitViewModel analogLimitViewModel = null;
            if (conditionViewModels?.Count > 0)
            {
                foreach (var conditionViewModel in conditionViewModels)
                {
                    if (conditionViewModel.Name == name)
                    {
                        analogLimitViewModel = conditionViewModel;
                        break;
                    }
                }
            }

            return analogLimitViewModel;
        }

        public IRuleItemViewModel Clone()
        {
            // The copy is built from a null rule, so it gets its own new AnalogLimitRule and never
            // shares the source's rule object.
            AnalogLimitDatagridViewModel analogLimitDatagridViewModel = new AnalogLimitDatagridViewModel(null);
            analogLimitDatagridViewModel.Name = this.Name;
            analogLimitDatagridViewModel.DeadBand = this.DeadBand;
            analogLimitDatagridViewModel.DelayInterval = this.DelayInterval;
            analogLimitDatagridViewModel.IsEndit = this.IsEndit;
            foreach (var analogLimitViewModel in this.ChildViewModels)
            {
                // Each row is cloned and its Parent cleared, then Name and LimitValue are copied
                // again explicitly before the row is added to the new grid.
                AnalogLimitViewModel tmpAnalogLimitViewModel = (analogLimitViewModel as AnalogLimitViewModel).Clone();
                tmpAnalogLimitViewModel.Parent = null;
                tmpAnalogLimitViewModel.Name = analogLimitViewModel.Name;
                tmpAnalogLimitViewModel.LimitValue = (analogLimitViewModel as AnalogLimitViewModel).LimitValue;
                analogLimitDatagridViewModel.AddChild(tmpAnalogLimitViewModel);
            }
            return analogLimitDatagridViewModel;

        }

        public override void Dispose()
        {
        }
    }


    /// <summary>
    /// Checks the trigger column: a value must pass NotNullRule and then map back to a
    /// CalculationType entry whose key reads as an int.
    /// </summary>
    public class CalculationTypeRule : IRule
    {
        private Dictionary<int, string> _dicDataType;

        readonly NotNullRule _notNullRule = new NotNullRule();
        public CalculationTypeRule()
        {
            // The enum's key-to-name table is built once per instance and reused for every cell
            // checked.
            _dicDataType = EnumHelper.ConvertEnumToDictionary<CalculationType, int, string>();
        }

        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;
            // An empty value is rejected first, with the empty-value message replacing
            // NotNullRule's own message.
            if (!_notNullRule.IsValidValue(value, out outMsg))
            {
                outMsg = string.Format("数据类型值为空");
                return false;
            }

            // The cell text is looked up among the table's names, and the key found must parse as
            // an int or the value is reported as invalid.
            string key = DictionaryHelper.GetKeyFromDicWithValue(_dicDataType, value?.ToString()).ToString();
            int id;
            if (!int.TryParse(key, out id))
            {
                outMsg = string.Format("数据类型的值非法");
                return false;
            }
            return true;
        }
        public void Dispose()
        {
            // Only drops the table; the validator is not meant to be used after this.
            _dicDataType = null;
        }
    }
    /// <summary>
    /// Same check as CalculationTypeRule, but for the AlarmLevel column, with the same messages.
    /// </summary>
    public class AlarmLevelRule : IRule
    {
        private Dictionary<int, string> _dicDataType;

        readonly NotNullRule _notNullRule = new NotNullRule();
        public AlarmLevelRule()
        {
            // Table of AlarmLevel keys and names used to map cell text back to a key.
            _dicDataType = EnumHelper.ConvertEnumToDictionary<AlarmLevel, int, string>();
        }

        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;
            if (!_notNullRule.IsValidValue(value, out outMsg))
            {
                outMsg = string.Format("数据类型值为空");
                return false;
            }

            // A cell value passes only when its text matches a level name whose key parses as an
            // int.
            string key = DictionaryHelper.GetKeyFromDicWithValue(_dicDataType, value?.ToString()).ToString();
            int id;
            if (!int.TryParse(key, out id))
            {
                outMsg = string.Format("数据类型的值非法");
                return false;
            }
            return true;
        }
        public void Dispose()
        {
            _dicDataType = null;
        }
    }
}
