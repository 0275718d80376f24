/*
 * Wraps one analog rule item as an editable grid row. The constructor copies the item's fields
 * into the row through LoadModel, the grid edits the properties, and SaveModel writes them back to
 * the same item. LoadModel sets FirstLoad around its assignments so that loading a name neither
 * runs the grid's duplicate check nor reports a rename. Renames after loading go through the
 * parent grid, which both vetoes duplicates and is told the old and new name.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataCheck.Rules;
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel
{
    /// <summary>
    /// One comparison row of the condition grid, mapped to an AnalogCalculatorRuleItem. Names
    /// that are taken in the grid are refused, except while FirstLoad is set.
    /// </summary>
    public class AnalogConditionViewModel : BaseCustomDataGridRow
    {
        private string _name;
        private bool _enable;
        private object _limitValue;
        /// <summary>
        /// A new row starts on Equal; LoadModel keeps this when the stored trigger is zero.
        /// </summary>
        private int _calculationType = (int)DataCheck.Rules.CalculationType.Equal;
        private string _description;

        /// <summary>
        /// Set only while LoadModel runs and cleared again at its end.
        /// </summary>
        public bool FirstLoad;

        public AnalogConditionViewModel(AnalogConditionDataGridViewModel parent, AnalogCalculatorRuleItem ruleItem)
            : this((BaseViewModel)parent, ruleItem)
        {
        }

        protected AnalogConditionViewModel(BaseViewModel parent, AnalogCalculatorRuleItem ruleItem)
        {
            Parent = parent;
            // A null item gets a fresh rule item, so the constructor always leaves a model for
            // LoadModel and SaveModel to work on.
            Model = ruleItem ?? new AnalogCalculatorRuleItem();
            DicCalculationType = EnumHelper.ConvertEnumToDictionary<CalculationType, int, string>();
            LoadModel();
        }

        protected override bool IsModelMap { get; set; } = true;

        public bool IsSysRule { get; set; }

        /// <summary>
        /// The Name and trigger columns name this as their enable source, so setting it false locks
        /// those two cells.
        /// </summary>
        public bool IsSysRuleEdit { get; set; } = true;

        public Dictionary<int, string> DicCalculationType { get; set; }

        [CustomDatagridCol(ColumnType.CheckBox, "是否启用", "Enable", MinWidth = 50)]
        public bool Enable
        {
            get => _enable;
            set
            {
                if (_enable != value)
                {
                    _enable = value;
                    OnPropertyChanged("Enable");
                }
            }
        }

        [CustomDatagridCol(ColumnType.TextLineEdit, "类型", "Name", IsEnableSource = "IsSysRuleEdit", MinWidth = 90)]
        public override string Name
        {
            get => _name;
            set
            {
                // Blank input is dropped silently, so a named row cannot be cleared back to empty.
                if (value == _name || string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                var grid = Parent as CustomDataGridViewModel;
                // A parent that is not a CustomDataGridViewModel skips both the duplicate check
                // and the rename notice.
                if (!FirstLoad && grid != null && grid.CheckExistSameName(value))
                {
                    return;
                }
                // The first name a row gets is not a rename, so the handler and IsModify are
                // touched only when a previous name exists.
                if (!FirstLoad && !string.IsNullOrEmpty(_name))
                {
                    grid?.ModifyTagNameHandler(_name, value);
                    IsModify = true;
                }
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        [CustomDatagridCol(ColumnType.TextLineEdit, "限值", "LimitValue", MinWidth = 90)]
        public object LimitValue
        {
            get => _limitValue;
            set
            {
                if (!Equals(_limitValue, value))
                {
                    _limitValue = value;
                    OnPropertyChanged("LimitValue");
                }
            }
        }

        [CustomDatagridCol(ColumnType.ComboBox, "触发", "CalculationType", MinWidth = 90, ComboBoxItemSource = "DicCalculationType", ComboBoxTxtDataSource = "CalculationTypeText", IsEnableSource = "IsSysRuleEdit")]
        public int CalculationType
        {
            get => _calculationType;
            set
            {
                if (_calculationType != value)
                {
                    _calculationType = value;
                    OnPropertyChanged("CalculationType");
                    // CalculationTypeText is derived from this value, so its change is raised as
                    // well for the grid's text column.
                    OnPropertyChanged("CalculationTypeText");
                }
            }
        }

        public string CalculationTypeText => ((CalculationType)CalculationType).ToString();

        [CustomDatagridCol(ColumnType.TextLineEdit, "描述", "Description", MinWidth = 90)]
        public string Description
        {
            get => _description;
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        public override void LoadModel()
        {
            var item = Model as AnalogCalculatorRuleItem;
            FirstLoad = true;
            IsSysRule = item.IsSysRule;
            Enable = item.Enable;
            Name = item.Name;
            LimitValue = item.LimitValue;
            // A stored trigger of 0 keeps the row's current value (Equal on a new row); any other
            // value replaces it.
            CalculationType = item.CalculationType == 0 ? CalculationType : (int)item.CalculationType;
            Description = item.Description;
            FirstLoad = false;
            // The setters above may have marked the row modified, but loading is not an edit.
            IsModify = false;
        }

        public override void SaveModel()
        {
            // A Model of another type is logged and left untouched.
            if (!(Model is AnalogCalculatorRuleItem item))
            {
                Logger.Info("Model is Null");
                return;
            }
            item.IsSysRule = IsSysRule;
            item.Enable = Enable;
            item.Name = Name;
            item.LimitValue = LimitValue;
            item.CalculationType = (CalculationType)CalculationType;
            item.Description = Description;
        }

        /// <summary>
        /// A copy on a new rule item under the same grid, without name and limit.
        /// </summary>
        public AnalogConditionViewModel Clone()
        {
            // Passing null gives the copy its own new rule item, so it never shares a model with
            // this row; its name and limit stay as LoadModel read them from that empty item.
            return new AnalogConditionViewModel(Parent, null) { Enable = Enable, CalculationType = CalculationType, Description = Description };
        }
    }

    /// <summary>
    /// One limit row of the limit grid; built-in rows keep their trigger.
    /// </summary>
    public class AnalogLimitViewModel : AnalogConditionViewModel
    {
        public AnalogLimitViewModel(AnalogLimitDatagridViewModel parent, AnalogCalculatorRuleItem ruleItem)
            : base(parent, ruleItem)
        {
        }

        /// <summary>
        /// This hides the base Clone rather than overriding it, so a call through an
        /// AnalogConditionViewModel reference still yields a base-typed row.
        /// </summary>
        public new AnalogLimitViewModel Clone()
        {
            // If Parent is not a limit grid, the cast gives null and the copy is built with a null
            // parent.
            return new AnalogLimitViewModel(Parent as AnalogLimitDatagridViewModel, null) { Enable = Enable, CalculationType = CalculationType, Description = Description };
        }
    }
}
