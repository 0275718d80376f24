/*
 * Keeps alarm templates as a two-level tree: AlarmTemplate holds RuleTemplates by name, and each
 * RuleTemplate holds its IAlarmRule objects by name. Both lists are created on first read with
 * their owner passed in, so reading them never gives null. The indexer, GetKeys, GetValues and
 * IsUniqueName all go to those lists. Start and Stop on a template pass to each of its rules.
 */
using System.Collections.Generic;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Common.Collection;

namespace ZALVIRIO.SCADA.Alarm
{
    /// <summary>
    /// 报警模板: a named set of rules that alarm items link by name.
    /// </summary>
    public class RuleTemplate : BaseObjCollection<IAlarmRule>
    {
        private ObjectCollection<RuleTemplate, IAlarmRule> _rulesTemplate;

        public AlarmType AlarmType { get; set; }

        public ObjectCollection<RuleTemplate, IAlarmRule> RulesTemplate
        {
            // A template built or read without a rule list gets an empty one on first read.
            // Setting null makes the next read create a new empty list.
            get => _rulesTemplate ?? (_rulesTemplate = new ObjectCollection<RuleTemplate, IAlarmRule>(this));
            set => _rulesTemplate = value;
        }

        public void Start()
        {
            // Every rule is reached here; BaseAlarmRule.Start then starts only its enabled items.
            foreach (IAlarmRule rule in RulesTemplate)
            {
                rule.Start();
            }
        }

        public void Stop()
        {
            foreach (IAlarmRule rule in RulesTemplate)
            {
                rule.Stop();
            }
        }

        public override IAlarmRule this[string name] => RulesTemplate[name];

        public override List<string> GetKeys()
        {
            return RulesTemplate.Keys;
        }

        public override List<IAlarmRule> GetValues()
        {
            return RulesTemplate.Values;
        }

        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            // A name counts as free when looking it up gives null.
            return RulesTemplate[name] == null;
        }
    }

    /// <summary>
    /// The templates of a module, kept in its file; named "AlarmTemplate" as the editor's
    /// template list.
    /// </summary>
    public class AlarmTemplate : BaseObjCollection<RuleTemplate>
    {
        private ObjectCollection<AlarmTemplate, RuleTemplate> _templates;

        public AlarmTemplate()
        {
            Name = "AlarmTemplate";
        }

        /// <summary>
        /// FullName returns only the Name, "AlarmTemplate", with nothing prefixed from an owner.
        /// </summary>
        public override string FullName => Name;

        public ObjectCollection<AlarmTemplate, RuleTemplate> Templates
        {
            // Created lazily with this object as owner, as RulesTemplate is in RuleTemplate.
            get => _templates ?? (_templates = new ObjectCollection<AlarmTemplate, RuleTemplate>(this));
            set => _templates = value;
        }

        public override RuleTemplate this[string name] => Templates[name];

        public override List<string> GetKeys()
        {
            return Templates.Keys;
        }

        public override List<RuleTemplate> GetValues()
        {
            return Templates.Values;
        }

        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            return Templates[name] == null;
        }
    }
}
