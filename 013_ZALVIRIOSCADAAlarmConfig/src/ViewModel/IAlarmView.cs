/*
 * Contract for an alarm view: a save flag plus the rule item view models it holds.
 */
using ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    public interface IAlarmView
    {
        bool IsSave
        {
            get;
            set;
        }

        List<IRuleItemViewModel> GetRuleViewModels();
    }
}
