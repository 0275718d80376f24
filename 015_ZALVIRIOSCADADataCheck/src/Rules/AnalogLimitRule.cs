/*
 * Analog limit rule that routes its checks through an AnalogLimitRuleSection. On start it resolves
 * each enabled calculator item's threshold and registers the items that stay enabled into the
 * section's sorted lists, and every check is then answered by the section. Stop clears the section
 * and stops the children, after which Start can run again. When a linked tag moves a threshold,
 * the child item calls UpdataSectionWhenLimitChanged so the section re-sorts it, and the limit
 * getters combine neighbouring thresholds with DeadBand.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.DataCheck.Interface;
using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;
using System;

namespace ZALVIRIO.SCADA.DataCheck.Rules
{
    [Serializable]
    public class AnalogLimitRule : BaseAlarmRule
    {
        private AnalogLimitRuleSection _analogLimitRuleSection;
        /// <summary>
        /// Guards Start, so a second call before Stop does not register the same items into the
        /// section twice.
        /// </summary>
        private bool _isStarted = false;

        [JsonIgnore]
        internal AnalogLimitRuleSection AnalogLimitRuleSection
        {
            // The section is created on first use and left out of JSON, so a loaded rule starts
            // with empty lists.
            get => _analogLimitRuleSection??(_analogLimitRuleSection=new AnalogLimitRuleSection());
            set => _analogLimitRuleSection=value;
        }

        public AnalogLimitRule()
        {
            Name=RuleType.ToString();
        }

        [JsonIgnore]
        public override RuleType RuleType => RuleType.AnalogLimit;

        public override string ClassType { get; set; } = "AnalogLimitRule";

        [Script("死区", VisibleLevel = VisibleLevel.DesignOnly)]
        public double DeadBand { get; set; }

        [Script("延迟", VisibleLevel = VisibleLevel.DesignOnly)]
        public int DelayInterval { get; set; }

        public override void Start()
        {
            if (_isStarted)
                return;
            foreach (IRuleItem item in ChildRules)
            {
                AnalogCalculatorRuleItem analogCalculatorRuleItem = item as AnalogCalculatorRuleItem;
                if (analogCalculatorRuleItem == null || !analogCalculatorRuleItem.Enable)
                    continue;
                // Start resolves Value from LimitValue and can switch Enable off when the limit
                // can't be resolved, which is why Enable is read again before registering.
                analogCalculatorRuleItem.Start();
                if (!analogCalculatorRuleItem.Enable)
                    continue;
                AnalogLimitRuleSection.RegisterRuleItem(analogCalculatorRuleItem);
            }

            _isStarted = true;
        }

        public override void Stop()
        {
            // Dispose empties the lists and caches but keeps the instance, so a later Start
            // registers into the same section object.
            AnalogLimitRuleSection?.Dispose();
            foreach (var item in ChildRules)
            {
                item.Stop();
            }
            _isStarted = false;
        }

        public override bool Check(object value, DataCheckItem item)
        {
            return AnalogLimitRuleSection.Check(value, item);
        }

        public void UpdataSectionWhenLimitChanged(AnalogCalculatorRuleItem item)
        {
            AnalogLimitRuleSection?.UpdataWhenLimitChanged(item);
        }

        internal double GetMaxLimitValue(AnalogCalculatorRuleItem item)
        {
            return AnalogLimitRuleSection.GetMaxLimitValue(item, DeadBand);
        }

        internal double GetMinLimitValue(AnalogCalculatorRuleItem item)
        {
            return AnalogLimitRuleSection.GetMinLimitValue(item, DeadBand);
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
            if (parent != null && parent.Identity == long.MinValue)
                return ChildRules[name] == null;
            if (parent != null)
                return parent.IsUniqueName(name, new AnalogLimitRule { Identity = long.MinValue });
            return true;
        }
    }
}
