/*
 * Edits the deviation items of one rule in a grid. The constructor uses a new AnalogDeviationRule
 * when given null, takes the rule as Model, hides most tool buttons and loads one row per
 * DeviationRuleItem among the rule's ChildRules. Rows from IsSysRule items are system rows and
 * cannot be removed, while rows from Add are user rows. SaveModel replaces all ChildRules with the
 * rows' items in grid order, and Clone builds a separate grid from copies of the rows.
 */
using System.Linq;
using ZALVIRIO.SCADA.DataCheck.Interface;
using ZALVIRIO.SCADA.DataCheck.Rules;
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel
{
    /// <summary>
    /// Grid of the deviation items of one AnalogDeviationRule; built-in rows cannot be removed.
    /// </summary>
    public class AnalogDeviationDatagridViewModel : CustomDataGridViewModel, IRuleItemViewModel
    {
        public AnalogDeviationDatagridViewModel(IDataCheckRule alarmRule)
        {
            // A null rule is replaced by a new AnalogDeviationRule so that AlarmRule is set before
            // LoadModel and SaveModel read it.
            AlarmRule = alarmRule ?? new AnalogDeviationRule();
            Model = AlarmRule;
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolSaveButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            LoadModel();
        }

        protected override bool IsModelMap { get; set; } = true;

        public IDataCheckRule AlarmRule { get; set; }

        public RuleType AlarmRuleType { get; set; } = RuleType.AnalogDeviation;

        public bool IsSave { get; set; } = true;

        public override void LoadModel()
        {
            Name = AlarmRule.Name;
            // OfType keeps only DeviationRuleItem children; any other child rules get no row, and
            // because SaveModel clears ChildRules they are not written back.
            foreach (var item in AlarmRule.ChildRules.OfType<DeviationRuleItem>())
            {
                // System items get IsSysRuleEdit false and user items get true, so the two flags
                // are always opposite on loaded rows.
                AddChild(new AnalogDeviationViewModel(this, item) { IsSysRule = item.IsSysRule, IsSysRuleEdit = !item.IsSysRule });
            }
        }

        /// <summary>
        /// Rebuilds the rule's items from the rows; with IsSave false they are saved disabled.
        /// </summary>
        public override void SaveModel()
        {
            // All child rules are cleared first, so the rule ends up holding exactly the rows'
            // items in grid order.
            AlarmRule.ChildRules.Clear();
            foreach (var row in ChildViewModels)
            {
                row.SaveModel();
                var item = row.Model as DeviationRuleItem;
                // With IsSave false, every saved item is written with Enable false; IsSave starts
                // as true.
                if (!IsSave)
                {
                    item.Enable = false;
                }
                AlarmRule.ChildRules.Add(item);
            }
        }

        public override bool Add()
        {
            var row = new AnalogDeviationViewModel(this, new DeviationRuleItem()) { IsSysRule = false, IsSysRuleEdit = true };
            // The name joins "Deviation" with one more than the number GetMaxNum returns for that
            // prefix.
            row.Name = GetNewName("Deviation", GetMaxNum("Deviation") + 1);
            row.Enable = true;
            AddChild(row);
            return true;
        }

        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            // Rows of another type and system rows are refused with false, so built-in items
            // survive every remove.
            if (!(selectedBaseViewModel is AnalogDeviationViewModel row) || row.IsSysRule)
            {
                return false;
            }
            RemoveChild(selectedBaseViewModel, true);
            return true;
        }

        public IRuleItemViewModel Clone()
        {
            // The null argument gives the clone its own new AnalogDeviationRule rather than this
            // grid's rule.
            var clone = new AnalogDeviationDatagridViewModel(null) { Name = Name };
            foreach (AnalogDeviationViewModel row in ChildViewModels)
            {
                var copy = row.Clone();
                // Parent is cleared so the copy does not point at this grid; Name and LimitValue
                // are then copied from the source row explicitly.
                copy.Parent = null;
                copy.Name = row.Name;
                copy.LimitValue = row.LimitValue;
                clone.AddChild(copy);
            }
            return clone;
        }
    }
}
