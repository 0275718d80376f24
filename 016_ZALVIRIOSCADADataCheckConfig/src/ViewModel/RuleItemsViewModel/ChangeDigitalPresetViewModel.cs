/*
 * Row view model for the "BoolChanged" item of a digital preset. It copies Name, Enable and
 * Description between the view and a DigitagChangedRuleItem.
 */
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel
{
    public class ChangeDigitalPresetViewModel : DigitalPresetBaseViewModel
    {
        public ChangeDigitalPresetViewModel(DigitalPresetViewModel parent, DigitagChangedRuleItem digitalCalculatorRuleItem) : base(parent, digitalCalculatorRuleItem)
        {
            // These repeat what the base constructor set. With a null item, the view keeps an
            // empty name, Enable false and no description.
            Parent = parent;
            Model = digitalCalculatorRuleItem;
            if (Model == null)
            {
                return;
            }
            Name = digitalCalculatorRuleItem.Name;
            LoadModel();
        }

        public override void LoadModel()
        {
            // Expects Model to be a DigitagChangedRuleItem; the constructor calls this only after
            // its null check.
            DigitagChangedRuleItem model = Model as DigitagChangedRuleItem;
            Enable = model.Enable;
            Description = model.Description;
        }

        public override void SaveModel()
        {
            DigitagChangedRuleItem model = Model as DigitagChangedRuleItem;
            // A null Model is left as is here, unlike the On and Off view models, which create a
            // new item.
            if (model == null)
            {
                return;
            }
            model.Name = Name;
            model.Enable = Enable;
            model.Description = Description;
        }

        public override DigitalPresetBaseViewModel Clone()
        {
            // The clone gets a fresh rule item and no parent, and the copied values reach that
            // item only when SaveModel runs.
            return new ChangeDigitalPresetViewModel(null, new DigitagChangedRuleItem()) { Name = Name, Enable = Enable, Description = Description };
        }
    }
}
