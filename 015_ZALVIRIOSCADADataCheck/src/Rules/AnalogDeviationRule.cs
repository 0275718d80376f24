/*
 * Rule whose children are deviation items: it starts each enabled child and, on a check, runs each
 * enabled child against the incoming value and reports an alarm when at least one of them is met.
 * Its name defaults to its rule type, and name uniqueness is settled together with the parent
 * collection.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.DataCheck.Interface;
using System;
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;

namespace ZALVIRIO.SCADA.DataCheck.Rules
{
    [Serializable]
    public class AnalogDeviationRule:BaseAlarmRule
    {
        public AnalogDeviationRule()
        {
            Name = RuleType.ToString();
        }

        [JsonIgnore]
        public override RuleType RuleType => RuleType.AnalogDeviation;

        /// <summary>
        /// This string matches the case RuleJsonConverter uses to create this type when reading
        /// JSON, so changing it stops saved rules of this type from loading as this class.
        /// </summary>
        public override string ClassType { get; set; } = "AnalogDeviationRule";

        [Script("死区", VisibleLevel = VisibleLevel.DesignOnly)]
        public double DeadBand { get ; set ; }

        [Script("延时", VisibleLevel = VisibleLevel.DesignOnly)]
        public int DelayInterval { get; set; }

        public override void Start()
        {
            foreach(IRuleItem item in ChildRules)
            {
                DeviationRuleItem deviationRuleItem = item as DeviationRuleItem;
                if (deviationRuleItem.Enable)
                    deviationRuleItem.Start();
            }
        }

        public override bool Check(object value, DataCheckItem alarm)
        {
            bool ret = false;
            foreach(IRuleItem item in ChildRules)
            {
                DeviationRuleItem deviationRuleItem = item as DeviationRuleItem;
                // Children that are not deviation items become null after the cast and are skipped
                // along with the disabled ones.
                if (deviationRuleItem == null || !deviationRuleItem.Enable)
                    continue;
                // Every enabled item is checked, and the rule reports an alarm if any item is met.
                if (deviationRuleItem.Check(value, alarm))
                    ret = true;
            }

            return ret;
        }

        public override IRuleItem this[string name] => ChildRules[name];

        public override List<string> GetKeys()
        {
            return ChildRules.Keys;
        }

        public override List<IRuleItem> GetValues()
        {
            return ChildRules.Values;
        }

        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            // A parent whose Identity is long.MinValue is a probe built in the branch below, and
            // then the name is unique when ChildRules returns null for it. Otherwise the question
            // goes to the parent with a fresh probe of this rule type, and with no parent any name
            // is accepted.
            if (parent != null && parent.Identity == long.MinValue)
                return ChildRules[name] == null;
            if (parent != null)
                return parent.IsUniqueName(name, new AnalogDeviationRule { Identity = long.MinValue });
            return true;
        }
    }
}
