/*
 * Numeric threshold item. Start turns LimitValue into the double Value, either by parsing a number
 * or by reading and then following a linked tag. Check compares an incoming value against Value
 * according to CalculationType. Tag changes update Value and ask the parent limit rule to re-sort
 * the item, Stop unsubscribes, and any failure to resolve the limit switches the item off.
 */
using System;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.DataCheck.Helper;

namespace ZALVIRIO.SCADA.DataCheck.Rules.RuleItems
{
    public class AnalogCalculatorRuleItem : BaseRuleItem<double>
    {
        [Script("触发",VisibleLevel = VisibleLevel.DesignOnly)]
        public CalculationType CalculationType { get; set ; }

        public override string ClassType { get; set; } = "AnalogCalculatorRuleItem";

        /// <summary>
        /// Tolerance for Equal: 1.00000001 and 1.0 differ by 1e-8, which is below this, so they
        /// count as equal.
        /// </summary>
        private const double Precision = 0.0000001;

        public override void Start()
        {
            try
            {
                if (Enable)
                {
                    // Convert.ToString turns a null LimitValue into an empty string, which fails
                    // the numeric parse below and disables the item.
                    string limitValue = Convert.ToString(LimitValue);
                    // A prefix of IO or Tag, in any letter case, marks the limit as a tag
                    // reference rather than a number.
                    if (limitValue.StartsWith("IO", StringComparison.OrdinalIgnoreCase) || limitValue.StartsWith("Tag", StringComparison.OrdinalIgnoreCase))
                    {
                        LinkTag = DataCheckHelper.GetTag(limitValue);
                        if (LinkTag != null && LinkTag is IRealTag)
                        {
                            // Takes the tag's current value right away, so the item has a
                            // threshold before the first change event arrives.
                            Value = Convert.ToDouble(LinkTag.Value);
                            LinkTag.ValueChanged += TagValueChanged;

                        }
                        else
                        {
                            Enable = false;
                            Logger.Warn($"tag {limitValue} is not exist");
                        }
                    }
                    else
                    {
                        double val;
                        if (double.TryParse(limitValue, out val))
                        {
                            Value = val;
                        }
                        else
                        {
                            Enable = false;
                            Logger.Warn($"{Name} converter limit value error");
                        }

                    }
                }
            }
            catch(Exception e)
            {
                Logger.WarnException(e);
            }
        }

        private void TagValueChanged(object sender, TagChangedEventArgs e)
        {
            // Insert events are ignored, and for other events an unparsable value leaves Value
            // unchanged. A parsed value replaces the threshold, and Recheck lets the owning
            // AnalogLimitRule move the item to its new sorted position.
            if (e.EventType == ValueChangedType.INSERT)
                return;
            double val;
            if(double.TryParse(e.Value.ToString(),out val))
            {
                Value = val;
                Recheck();
            }
        }

        public override void Stop()
        {
            if (LinkTag != null)
            {
                // Unsubscribes before dropping the reference, so later changes to that tag no
                // longer reach this item.
                LinkTag.ValueChanged -= TagValueChanged;
                LinkTag = null;
            }
        }

        public static bool CloseTo(double value1, double value2)
        {
            return Math.Abs(value1 - value2) < Precision;
        }

        public override bool Check(object value, DataCheckItem item)
        {
            return CalculatorValue(value, item);
        }

        private bool CalculatorValue(object value, DataCheckItem alarm)
        {
            try
            {
                // Conversion failures are logged and count as not met.
                double val = Convert.ToDouble(value);
                return CheckConditionAlarm(val, alarm);
            }
            catch(Exception e)
            {
                Logger.WarnException(e);
                return false;
            }
        }

        private bool CheckConditionAlarm(double value, DataCheckItem alarm)
        {
            switch (CalculationType)
            {
                case CalculationType.Equal:
                    return CloseTo(value, Value);
                case CalculationType.Morethan:
                    // Both bounds are inclusive: with Value 50, an input of exactly 50 meets both
                    // Morethan and Lessthan.
                    return value >= Value;
                case CalculationType.Lessthan:
                    return value <= Value;
                case CalculationType.Between:
                    return false;
                default:
                    return false;
            }
        }
    }
}
