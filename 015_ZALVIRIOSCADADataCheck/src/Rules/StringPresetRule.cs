/*
 * String preset rule that keeps the base start, stop and any-child check logic unchanged; it only
 * fixes its rule type, its JSON type tag and how child names are looked up and checked for
 * uniqueness.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.DataCheck.Interface;
using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.DataCheck.Rules
{
    [Serializable]
    public class StringPresetRule : BaseAlarmRule
    {
        public StringPresetRule()
        {
            Name = RuleType.ToString();
        }

        [JsonIgnore]
        public override RuleType RuleType => RuleType.StringPreset;

        public override string ClassType { get; set; } = "StringPresetRule";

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
            // long.MinValue in Identity marks a probe rule built below; when such a probe is the
            // parent, the name is checked against this rule's own children.
            if (parent != null && parent.Identity == long.MinValue)
                return ChildRules[name] == null;
            if (parent != null)
                return parent.IsUniqueName(name, new StringPresetRule { Identity = long.MinValue });
            return true;
        }
    }
}
