using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ZALVIRIO.SCADA.DataCheck;
using ZALVIRIO.SCADA.DataCheck.Helper;
using ZALVIRIO.SCADA.DataCheck.Interface;
using ZALVIRIO.SCADA.DataCheck.Rules;
using ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel
{
    /// <summary>
    /// Editor of one item's RuleTemplate: one editor per rule, shown together in the rule dialog;
    /// the editors write into the template's rules on save.
    /// </summary>
    public class DataCheckTemplateViewModel : BaseViewModel
    {
        protected override bool IsModelMap { get; set; } = false;

        public DataCheckTemplateViewModel(RuleTemplate ruleTemplate)
        {
            Model = ruleTemplate;
            Name = ruleTemplate?.Name;
        }

        /// <summary>
        /// The rules as the item's grid shows them; empty without a template.
        /// </summary>
        public string AlarmRulesStr => Model is RuleTemplate template ? DataCheckRuleStrHelper.TurnAlarmRulesToString(CreateRuleViewModels(), template.AlarmType) : string.Empty;

        /// <summary>
        /// Gives the template the name, kind and default rules of the kind, and an editor of it.
        /// </summary>
        public DataCheckTemplateViewModel CreateNewInstance(string name, RuleTemplate ruleTemplate, DataCheckType dataCheckType)
        {
            ruleTemplate.Name = name;
            ruleTemplate.AlarmType = dataCheckType;
            ruleTemplate.RulesTemplate.Clear();
            foreach (var rule in RuleItemHelper.GetDefaultRules(dataCheckType))
            {
                ruleTemplate.RulesTemplate.Add(rule);
            }
            return new DataCheckTemplateViewModel(ruleTemplate);
        }

        public List<IRuleItemViewModel> CreateRuleViewModels()
        {
            var viewModels = new List<IRuleItemViewModel>();
            foreach (IDataCheckRule rule in (Model as RuleTemplate).RulesTemplate)
            {
                switch (rule.RuleType)
                {
                    case RuleType.AnalogLimit:
                        viewModels.Add(new AnalogLimitDatagridViewModel(rule));
                        break;
                    case RuleType.AnalogCondition:
                        viewModels.Add(new AnalogConditionDataGridViewModel(rule));
                        break;
                    case RuleType.AnalogDeviation:
                        viewModels.Add(new AnalogDeviationDatagridViewModel(rule));
                        break;
                    case RuleType.DigitalPreset:
                        viewModels.Add(new DigitalPresetViewModel(rule as DigitalPresetRule));
                        break;
                    case RuleType.StringPreset:
                        viewModels.Add(new StringPresetDataGridViewModel(rule));
                        break;
                }
            }
            return viewModels;
        }

        private List<IRuleItemViewModel> _ruleViewModels;

        /// <summary>
        /// One tab per rule: a grid for the limit, condition, deviation and string rules, the
        /// on/off/change fields for the digital rule. True when the dialog is confirmed.
        /// </summary>
        public bool? ShowRuleConfigView()
        {
            _ruleViewModels = CreateRuleViewModels();
            var tabs = new TabControl();
            foreach (var viewModel in _ruleViewModels)
            {
                object content;
                if (viewModel is DigitalPresetViewModel digital)
                {
                    var panel = new StackPanel();
                    foreach (var child in new UIModel[] { digital.OPenDigitalPresetViewModel, digital.CloseDigitalPresetViewModel, digital.ChangeDigitalPresetViewModel }.Where(m => m != null))
                    {
                        panel.Children.Add(new AutoView(child));
                    }
                    content = panel;
                }
                else
                {
                    var grid = new CustomDataGridView(viewModel as CustomDataGridViewModel);
                    if (viewModel is AnalogLimitDatagridViewModel) grid.CreateCol<AnalogLimitViewModel>();
                    if (viewModel is AnalogConditionDataGridViewModel) grid.CreateCol<AnalogConditionViewModel>();
                    if (viewModel is AnalogDeviationDatagridViewModel) grid.CreateCol<AnalogDeviationViewModel>();
                    if (viewModel is StringPresetDataGridViewModel) grid.CreateCol<StringPresetViewModel>();
                    content = grid;
                }
                tabs.Items.Add(new TabItem { Header = (viewModel as BaseViewModel).Name, Content = content });
            }
            var frm = new AutoPopFrm { ContentSource = new BaseView { Content = tabs } };
            return ScadaWindowManager.ShowWindow(frm.CreateWindowSetting("数据校验规则"));
        }

        public override void LoadModel()
        {
        }

        /// <summary>
        /// Writes the edits of the last dialog into the template's rules.
        /// </summary>
        public override void SaveModel()
        {
            foreach (var viewModel in (_ruleViewModels ?? new List<IRuleItemViewModel>()).OfType<BaseViewModel>())
            {
                viewModel.SaveModel();
            }
        }
    }
}
