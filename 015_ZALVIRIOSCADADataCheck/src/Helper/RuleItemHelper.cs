/*
 * Builds the built-in default rules. Each rule is created fresh with its system rule items preset,
 * so editing one copy never touches another. GetDefaultRules picks the set for a check type and
 * uses the three Generate methods for rules that need preset items. Condition and string preset
 * rules are added with no items.
 */
namespace ZALVIRIO.SCADA.DataCheck.Helper
{
    using System.Collections.Generic;

    using ZALVIRIO.SCADA.DataCheck.Interface;
    using ZALVIRIO.SCADA.DataCheck.Rules;
    using ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;

    /// <summary>
    /// 内置规则校验项提供类
    /// </summary>
    public class RuleItemHelper
    {
        public static AnalogLimitRule GenerateLimitRule()
        {
            AnalogLimitRule rule = new AnalogLimitRule();
            // Two system items form a window: MoreThan with limit 0 and LessThan with limit 100.
            rule.ChildRules.Add(
                new AnalogCalculatorRuleItem
                    {
                        Name = "MoreThan",
                        CalculationType = CalculationType.Morethan,
                        LimitValue = 0,
                        IsSysRule = true,
                        AlarmContent = "大于"
                    });
            rule.ChildRules.Add(
                new AnalogCalculatorRuleItem
                    {
                        Name = "LessThan",
                        CalculationType = CalculationType.Lessthan,
                        LimitValue = 100,
                        IsSysRule = true,
                        AlarmContent = "小于"
                    });

            return rule;
        }

        public static AnalogDeviationRule GenerateDeviationRule()
        {
            AnalogDeviationRule rule = new AnalogDeviationRule();
            // Traced through DeviationRuleItem.Start, these defaults give Value 100 and Dvalue 10,
            // so values from 90 to 110 inclusive pass.
            rule.ChildRules.Add(
                new DeviationRuleItem
                    {
                        Name = "Minor",
                        LimitValue = 100,
                        DeviationValue = 10,
                        IsSysRule = true,
                        AlarmContent = "偏差校验"
                    });

            return rule;
        }

        public static DigitalPresetRule GenerateDigitalRule()
        {
            DigitalPresetRule rule = new DigitalPresetRule();
            // Each item's expected state comes from its Name at Start ("On" gives true, anything
            // else false), not from LimitValue.
            rule.ChildRules.Add(
                new DigitalCalculatorRuleItem { Name = "On", LimitValue = true, IsSysRule = true, AlarmContent = "开校验" });
            rule.ChildRules.Add(
                new DigitalCalculatorRuleItem { Name = "Off", LimitValue = false, IsSysRule = true, AlarmContent = "关校验" });

            return rule;
        }


        public static List<IDataCheckRule> GetDefaultRules(DataCheckType ruleType)
        {
            List<IDataCheckRule> rules = new List<IDataCheckRule>();
            // Any value outside the three handled cases falls through and returns an empty list.
            switch (ruleType)
            {
                case DataCheckType.Analog:

                    rules.Add(GenerateLimitRule());
                    rules.Add(GenerateDeviationRule());
                    rules.Add(new AnalogConditionRule());
                    break;
                case DataCheckType.String:
                    rules.Add(new StringPresetRule());
                    break;
                // Notype takes every built-in rule and is the only case that includes the digital
                // rule; String receives just one rule.
                case DataCheckType.Notype:
                    rules.Add(GenerateLimitRule());
                    rules.Add(GenerateDeviationRule());
                    rules.Add(new AnalogConditionRule());
                    rules.Add(GenerateDigitalRule());
                    rules.Add(new StringPresetRule());
                    break;
            }

            return rules;
        }
    }
}
