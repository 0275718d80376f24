/*
 * Contract for a data-check view: a save flag, plus the list of rule item view models it holds.
 */
using ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel
{
    public interface IDataCheckView
    {
        bool IsSave { get; set; }
        List<IRuleItemViewModel> GetRuleViewModels();
    }
}
