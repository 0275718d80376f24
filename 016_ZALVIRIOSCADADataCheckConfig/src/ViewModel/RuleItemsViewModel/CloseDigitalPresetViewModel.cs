/*
 * Row view model for the "Off" item of a digital preset. It copies Name, Enable and Description
 * between the view and a DigitalCalculatorRuleItem.
 */
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel
{
    public class CloseDigitalPresetViewModel : DigitalPresetBaseViewModel
    {
        public CloseDigitalPresetViewModel(DigitalPresetViewModel parent, DigitalCalculatorRuleItem digitalCalculatorRuleItem) : base(parent, digitalCalculatorRuleItem)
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
            // Expects Model to be a DigitalCalculatorRuleItem; the constructor calls this only
            // after its null check.
            DigitalCalculatorRuleItem model = Model as DigitalCalculatorRuleItem;
            Enable = model.Enable;
            Description = model.Description;
        }

        public override void SaveModel()
        {
            if (Model == null)
            {
                // A missing item is created so the values always have somewhere to go, and the
                // parent collects it through Model.
                Model = new DigitalCalculatorRuleItem();
            }
            DigitalCalculatorRuleItem model = Model as DigitalCalculatorRuleItem;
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
            return new CloseDigitalPresetViewModel(null, new DigitalCalculatorRuleItem()) { Name = Name, Enable = Enable, Description = Description };
        }
    }
}
