/*
 * Wraps one RuleTemplate as a row of the template grid: the constructor copies the template's Name
 * and AlarmType into the row, and SaveModel copies them back. Rule editors are not kept.
 * CreateRuleViewModels builds a fresh set from the template's rules each time it is called, for
 * the rule text, for Clone's callers and for the dialog. ShowRuleConfigView hands those editors to
 * a dialog. On save it has each editor write back into the template's rules, then refreshes the
 * rule text.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Alarm.Helper;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.AlarmConfig.View;
using ZALVIRIO.SCADA.AlarmConfig.ViewModel.RuleItemsViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    /// <summary>
    /// Row of the template list: one RuleTemplate, its kind and the text of its rules. The rules
    /// are edited in the analog, digital or string dialog of its kind.
    /// </summary>
    public class AlarmTemplateViewModel : BaseCustomDataGridRow
    {
        /// <summary>
        /// Backing field of AlarmType. It is set through the property so that the grid is notified.
        /// </summary>
        private AlarmType _alarmType;

        protected override bool IsModelMap { get; set; } = true;

        public AlarmTemplateViewModel(TemplatesDataGridViewModel parent, RuleTemplate ruleTemplate)
        {
            Parent = parent;
            // A null template is replaced by an empty one, so the casts of Model in the other
            // methods always find a RuleTemplate.
            Model = ruleTemplate ?? new RuleTemplate();
            LoadModel();
        }

        [CustomDatagridCol(ColumnType.TxtOrLabel, "名称", "Name", Order = 0, MinWidth = 100d)]
        public override string Name
        {
            get => base.Name;
            set => base.Name = value;
        }

        [CustomDatagridCol(ColumnType.TextBlock, "类型", "AlarmType", Order = 1, MinWidth = 80d)]
        public AlarmType AlarmType
        {
            get => _alarmType;
            set
            {
                // Change is raised only when the kind really differs, so reloading the same value
                // does not refresh the row.
                if (_alarmType != value)
                {
                    _alarmType = value;
                    OnPropertyChanged("AlarmType");
                }
            }
        }

        [CustomDatagridCol(ColumnType.TextBlock, "报警规则", "AlarmRulesStr", Order = 2, MinWidth = 200d, ToolTipSource = "AlarmRulesStr")]
        public string AlarmRulesStr => AlarmRuleStrHelper.TurnAlarmRulesToString(CreateRuleViewModels(), AlarmType);

        /// <summary>
        /// A new template of the kind with the kind's default rules.
        /// </summary>
        public static AlarmTemplateViewModel CreateNewInstance(string name, AlarmType alarmType)
        {
            var template = new RuleTemplate { Name = name, AlarmType = alarmType };
            // The kind's default rules go into the template before the row is built, so the new
            // row's rule text already lists them.
            foreach (var rule in AlarmRuleItemHelper.GetDefaultRules(alarmType))
            {
                template.RulesTemplate.Add(rule);
            }
            return new AlarmTemplateViewModel(TemplatesDataGridViewModel.GetInstance(), template) { Name = name };
        }

        public override void LoadModel()
        {
            var template = Model as RuleTemplate;
            Name = template.Name;
            AlarmType = template.AlarmType;
        }

        public override void SaveModel()
        {
            var template = Model as RuleTemplate;
            template.Name = Name;
            template.AlarmType = AlarmType;
        }

        /// <summary>
        /// A copy with its own rules (read back from their saved form), so edits of the copy leave
        /// this template as it is.
        /// </summary>
        public AlarmTemplateViewModel Clone()
        {
            // Saving first puts any unsaved Name or AlarmType edit of this row into the copy.
            SaveModel();
            // The JSON round trip builds a new template and new rule objects, so the copy shares
            // no rule with this row.
            var copy = JsonConvert.DeserializeObject<RuleTemplate>(JsonConvert.SerializeObject(Model));
            return new AlarmTemplateViewModel(Parent as TemplatesDataGridViewModel, copy);
        }

        /// <summary>
        /// The kind and all rule settings as one text; equal for templates with equal rules.
        /// </summary>
        public string GetRuleFullString()
        {
            // The kind's enum name is followed directly by the rules' JSON array. For a SingleBit
            // template this gives "SingleBit[...]", so two templates compare equal only when both
            // the kind and every rule setting match.
            return AlarmType + JsonConvert.SerializeObject((Model as RuleTemplate).RulesTemplate);
        }

        /// <summary>
        /// One editor per rule of the template, by rule kind.
        /// </summary>
        public List<IRuleItemViewModel> CreateRuleViewModels()
        {
            var viewModels = new List<IRuleItemViewModel>();
            foreach (IAlarmRule rule in (Model as RuleTemplate).RulesTemplate)
            {
                // A rule whose kind has no case here gets no editor. It is then left out of the
                // rule text and of the dialogs.
                switch (rule.AlarmRuleType)
                {
                    case AlarmRuleType.AnalogLimit:
                        viewModels.Add(new AnalogLimitDatagridViewModel(rule));
                        break;
                    case AlarmRuleType.AnalogCondition:
                        viewModels.Add(new AnalogConditionDataGridViewModel(rule));
                        break;
                    case AlarmRuleType.AnalogDeviation:
                        viewModels.Add(new AnalogDeviationDatagridViewModel(rule));
                        break;
                    case AlarmRuleType.AnalogRate:
                        viewModels.Add(new AnalogRateViewModel(rule));
                        break;
                    case AlarmRuleType.DigitalPreset:
                        // The digital editor receives the rule cast with as, which gives null if
                        // the rule is not a DigitalPresetRule.
                        viewModels.Add(new DigitalPresetViewModel(rule as DigitalPresetRule));
                        break;
                    case AlarmRuleType.StringPreset:
                        viewModels.Add(new StringPresetDataGridViewModel(rule));
                        break;
                    case AlarmRuleType.StringChanged:
                        viewModels.Add(new StringChangedViewModel(rule));
                        break;
                }
            }
            return viewModels;
        }

        /// <summary>
        /// Opens the rule dialog of the template's kind (digital, string, else analog); on save the
        /// editors write into the template's rules and true is returned.
        /// </summary>
        public bool? ShowRuleConfigView()
        {
            var viewModels = CreateRuleViewModels();
            bool saved;
            if (AlarmType == AlarmType.SingleBit)
            {
                var view = new DigitalView(viewModels, false);
                ScadaWindowManager.ShowWindow(view.CreateWindowSetting("开关量报警"));
                // The saved flag is read from the view once ShowWindow has returned.
                saved = view.IsSave;
            }
            else if (AlarmType == AlarmType.TextDisplay)
            {
                // Only the first string-preset editor is shown. Without one, a new editor built on
                // a null rule is used.
                var grid = viewModels.OfType<StringPresetDataGridViewModel>().FirstOrDefault() ?? new StringPresetDataGridViewModel(null);
                var frm = new AutoPopFrm { ContentSource = new CustomDataGridView(grid) };
                // Only a true window result counts as saved; false and null both cancel.
                saved = ScadaWindowManager.ShowWindow(frm.CreateWindowSetting("字符串报警")) == true;
                // The list is narrowed to the shown grid, so only its edits are written below.
                viewModels = new List<IRuleItemViewModel> { grid };
            }
            else
            {
                var view = new AnalogsView(viewModels, false);
                ScadaWindowManager.ShowWindow(view.CreateWindowSetting("模拟量报警"));
                saved = view.IsSave;
                // The analog view's own editor list replaces the one passed in, so the editors the
                // dialog ends with are the ones saved.
                viewModels = view.GetRuleViewModels();
            }
            if (!saved)
            {
                // Cancel returns false rather than null, so this method returns only true or
                // false.
                return false;
            }
            foreach (var viewModel in viewModels.OfType<BaseViewModel>())
            {
                // Only editors that derive from BaseViewModel are written back.
                viewModel.SaveModel();
            }
            OnPropertyChanged("AlarmRulesStr");
            return true;
        }
    }
}
