/*
 * Builds the built-in rules that a new alarm template starts with, chosen by the template's kind.
 * Each Generate method creates one rule and fills its ChildRules with system items (IsSysRule
 * true) under fixed names. GetDefaultRules decides which rules a kind receives and returns them in
 * a fixed order. The items keep their default settings, so Enable is false and LimitValue is null
 * until someone edits them.
 */
using ZALVIRIO.SCADA.Alarm;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Alarm.Interface;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.Alarm.Rules.RuleItems;

namespace ZALVIRIO.SCADA.Alarm.Helper
{
    /// <summary>
    /// 内置报警规则: the rules a new template of a kind starts with; their items are off until
    /// edited.
    /// </summary>
    public class AlarmRuleItemHelper
    {
        public static AnalogLimitRule GenerateLimitRule()
        {
            var rule = new AnalogLimitRule();
            // The four limit items run from LowLow to HiHi: the outer pair is Serious, the inner
            // pair Caution, the lows use Lessthan and the highs Morethan. Under AnalogLimitRule
            // that CalculationType also decides which way DeadBand shifts the value while an item
            // is raised.
            rule.ChildRules.Add(new AnalogCalculatorRuleItem { Name = "LowLow", CalculationType = CalculationType.Lessthan, AlarmLevel = AlarmLevel.Serious, IsSysRule = true });
            rule.ChildRules.Add(new AnalogCalculatorRuleItem { Name = "Low", CalculationType = CalculationType.Lessthan, AlarmLevel = AlarmLevel.Caution, IsSysRule = true });
            rule.ChildRules.Add(new AnalogCalculatorRuleItem { Name = "Hi", CalculationType = CalculationType.Morethan, AlarmLevel = AlarmLevel.Caution, IsSysRule = true });
            rule.ChildRules.Add(new AnalogCalculatorRuleItem { Name = "HiHi", CalculationType = CalculationType.Morethan, AlarmLevel = AlarmLevel.Serious, IsSysRule = true });
            return rule;
        }

        public static AnalogDeviationRule GenerateDeviationRule()
        {
            var rule = new AnalogDeviationRule();
            rule.ChildRules.Add(new DeviationRuleItem { Name = "Deviation", IsSysRule = true });
            return rule;
        }

        public static AnalogRateRule GenerateRateRule()
        {
            var rule = new AnalogRateRule();
            rule.ChildRules.Add(new RateOfChangeRuleItem { Name = "RateHi", IsSysRule = true });
            // The falling item is a RateOfChangeLowRuleItem, which compares with Lessthan and also
            // raises on a value that stays unchanged. It is added after the rising item, matching
            // the order AnalogRateRule describes.
            rule.ChildRules.Add(new RateOfChangeLowRuleItem { Name = "RateLow", IsSysRule = true });
            return rule;
        }

        public static DigitalPresetRule GenerateDigitalRule()
        {
            var rule = new DigitalPresetRule();
            // "On" and "Off" share one class, and their names matter: Start copies each item's
            // Name onto its data check item.
            rule.ChildRules.Add(new DigitalCalculatorRuleItem { Name = "On", IsSysRule = true });
            rule.ChildRules.Add(new DigitalCalculatorRuleItem { Name = "Off", IsSysRule = true });
            rule.ChildRules.Add(new DigitagChangedRuleItem { Name = "BoolChanged", IsSysRule = true });
            return rule;
        }

        public static StringChangedRule GenerateStringChangedRule()
        {
            var rule = new StringChangedRule();
            rule.ChildRules.Add(new StringChangedRuleItem { Name = "StringChanged", IsSysRule = true });
            return rule;
        }

        /// <summary>
        /// Analog: limit, condition, deviation and rate; SingleBit: digital; TextDisplay: string
        /// preset and change; AllInOne and Others: all of them; any other kind: none.
        /// </summary>
        public static List<IAlarmRule> GetDefaultRules(AlarmType alarmType)
        {
            var rules = new List<IAlarmRule>();
            // AllInOne and Others are treated alike and get every rule. NULL, StartStopConfig and
            // any other value fail all three tests and give an empty list. Because BIT, INT and
            // REAL reuse 0, 1 and 2, INT (1) gets the digital rule, just as SingleBit does.
            bool all = alarmType == AlarmType.AllInOne || alarmType == AlarmType.Others;
            if (all || alarmType == AlarmType.Analog)
            {
                rules.Add(GenerateLimitRule());
                // Unlike the rules built by the Generate methods, the condition rule starts with
                // no items.
                rules.Add(new AnalogConditionRule());
                rules.Add(GenerateDeviationRule());
                rules.Add(GenerateRateRule());
            }
            if (all || alarmType == AlarmType.SingleBit)
            {
                rules.Add(GenerateDigitalRule());
            }
            if (all || alarmType == AlarmType.TextDisplay)
            {
                // The string preset rule likewise starts empty; only the changed rule comes with
                // an item.
                rules.Add(new StringPresetRule());
                rules.Add(GenerateStringChangedRule());
            }
            return rules;
        }
    }
}
