/*
 * Named set of check rules that a DataCheckItem evaluates, kept in RulesTemplate with the template
 * as their owner. The collection overrides forward to RulesTemplate. GetAlarmType derives a
 * category from the rules rather than reading the stored AlarmType.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.DataCheck.Interface;
using System;
using System.Collections.Generic;




namespace ZALVIRIO.SCADA.DataCheck
{
    public class RuleTemplate : BaseObjCollection<IDataCheckRule>
    {
        public const string TemplateName = "Template";

        private ObjectCollection<RuleTemplate, IDataCheckRule> _rulesTemplate;

        [Script("类型", VisibleLevel = VisibleLevel.Normal)]
        public DataCheckType AlarmType { get; set; }

        public ObjectCollection<RuleTemplate, IDataCheckRule> RulesTemplate
        {
            get
            {
                return _rulesTemplate ?? (_rulesTemplate = new ObjectCollection<RuleTemplate, IDataCheckRule>(this));
            }
            set
            {
                _rulesTemplate = value;
            }
        }

        /// <summary>
        /// Only the first rule decides: StringPreset gives String, any of the three analog rule
        /// types gives Analog, and an empty set or any other type gives Notype. Example: rules
        /// {AnalogLimit, StringPreset} yield Analog.
        /// </summary>
        internal DataCheckType GetAlarmType()
        {
            if (RulesTemplate.Count <= 0)
            {
                return DataCheckType.Notype;
            }
            IDataCheckRule rule = RulesTemplate[0];
            if (rule.RuleType == RuleType.StringPreset)
            {
                return DataCheckType.String;
            }
            if (rule.RuleType == RuleType.AnalogCondition || rule.RuleType == RuleType.AnalogDeviation || rule.RuleType == RuleType.AnalogLimit)
            {
                return DataCheckType.Analog;
            }
            return DataCheckType.Notype;
        }

        public override IDataCheckRule this[string name] => RulesTemplate[name];

        public override List<string> GetKeys()
        {
            return RulesTemplate.Keys;
        }

        public override List<IDataCheckRule> GetValues()
        {
            return RulesTemplate.Values;
        }

        /// <summary>
        /// When the parent argument is a probe with Identity long.MinValue, the name is checked
        /// against this template's rules. Otherwise the check goes to the given parent with a fresh
        /// probe, and with no parent any name is accepted.
        /// </summary>
        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            if (parent != null && parent.Identity == long.MinValue)
            {
                return RulesTemplate[name] == null;
            }
            return parent?.IsUniqueName(name, new RuleTemplate { Identity = long.MinValue }) ?? true;
        }

        /// <summary>
        /// Without a parent, the bare Name is used; under a parent whose full name is X, a template
        /// named T1 becomes X.T1.
        /// </summary>
        public override string FullName
        {
            get
            {
                if (Parent != null)
                {
                    return Parent.FullName + "." + this.Name;
                }
                return this.Name;
            }
        }
    }

}
