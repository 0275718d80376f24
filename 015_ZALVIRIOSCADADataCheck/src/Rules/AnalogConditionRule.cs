/*
 * Analog condition rule whose named collection view forwards to ChildRules. Its RuleType is fixed
 * and kept out of JSON, and a new instance is named after that type, AnalogCondition.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.DataCheck.Interface;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.DataCheck.Rules
{
    [System.Serializable]
    public class AnalogConditionRule : BaseAlarmRule
    {
        [JsonIgnore]
        public override RuleType RuleType { get { return RuleType.AnalogCondition; } }

        public override string ClassType { get; set; } = nameof(AnalogConditionRule);

        public AnalogConditionRule()
        {
            this.Name = RuleType.ToString();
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

        /// <summary>
        /// The long.MinValue probe marks a call from a child, so the name is checked against
        /// ChildRules. Any other call goes to the given parent with a fresh probe, and with no
        /// parent the name is accepted.
        /// </summary>
        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            if (parent != null && parent.Identity == long.MinValue)
            {
                return ChildRules[name] == null;
            }
            return parent?.IsUniqueName(name, new AnalogConditionRule { Identity = long.MinValue }) ?? true;
        }
    }
}
