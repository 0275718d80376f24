using System;
using DataCheckItems = ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;

namespace ZALVIRIO.SCADA.Alarm.Rules.RuleItems
{
    /// <summary>
    /// "On" is raised while the value is true, any other name while it is false.
    /// </summary>
    public class DigitalCalculatorRuleItem : BaseRuleItem<bool>
    {
        protected override DataCheckItems.BaseRuleItem<bool> CreateChecker()
        {
            return new DataCheckItems.DigitalCalculatorRuleItem();
        }

        public override bool Check(object value, AlarmItem alarm)
        {
            return Checks(value);
        }
    }

    /// <summary>
    /// Raised by a value that differs from the previous one, cleared by the next equal one.
    /// </summary>
    public class DigitagChangedRuleItem : BaseRuleItem<bool>
    {
        public override bool Check(object value, AlarmItem alarm)
        {
            return alarm != null && alarm.HasLastValue && !Equals(Convert.ToString(value), Convert.ToString(alarm.LastValue));
        }
    }

    /// <summary>
    /// Raised while the text equals LimitValue exactly.
    /// </summary>
    public class StringCalculatorRuleItem : BaseRuleItem<string>
    {
        protected override DataCheckItems.BaseRuleItem<string> CreateChecker()
        {
            return new DataCheckItems.StringCalculatorRuleItem { LimitValue = LimitValue };
        }

        public override bool Check(object value, AlarmItem alarm)
        {
            return Checks(value);
        }
    }

    /// <summary>
    /// Raised by a text that differs from the previous one, cleared by the next equal one.
    /// </summary>
    public class StringChangedRuleItem : BaseRuleItem<string>
    {
        public override bool Check(object value, AlarmItem alarm)
        {
            return alarm != null && alarm.HasLastValue && Convert.ToString(value) != Convert.ToString(alarm.LastValue);
        }
    }
}
