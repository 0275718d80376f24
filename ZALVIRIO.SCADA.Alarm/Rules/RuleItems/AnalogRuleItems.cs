using System;
using System.Globalization;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Alarm.Helper;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.DataCheck.Helper;
using DataCheckRules = ZALVIRIO.SCADA.DataCheck.Rules;
using DataCheckItems = ZALVIRIO.SCADA.DataCheck.Rules.RuleItems;

namespace ZALVIRIO.SCADA.Alarm.Rules.RuleItems
{
    /// <summary>
    /// Compares the value with its limit (limit and condition rules). Under a limit rule a raised
    /// upper limit clears only below limit - DeadBand, a raised lower limit only above limit +
    /// DeadBand.
    /// </summary>
    public class AnalogCalculatorRuleItem : BaseRuleItem<double>
    {
        [Script("触发", VisibleLevel = VisibleLevel.DesignOnly)]
        public CalculationType CalculationType { get; set; }

        protected override DataCheckItems.BaseRuleItem<double> CreateChecker()
        {
            return new DataCheckItems.AnalogCalculatorRuleItem { LimitValue = LimitValue, CalculationType = (DataCheckRules.CalculationType)CalculationType };
        }

        public override bool Check(object value, AlarmItem alarm)
        {
            double deadBand = (Parent as AnalogLimitRule)?.DeadBand ?? 0;
            if (deadBand == 0 || alarm == null || !alarm.IsActive(this) || !TryGetNumber(value, out double number))
            {
                return Checks(value);
            }
            switch (CalculationType)
            {
                case CalculationType.Morethan:
                    return Checks(number + deadBand);
                case CalculationType.Lessthan:
                    return Checks(number - deadBand);
                default:
                    return Checks(value);
            }
        }
    }

    /// <summary>
    /// Raised while the value lies outside LimitValue ± DeviationValue; once raised it clears only
    /// inside the band narrowed by the rule's DeadBand on both sides.
    /// </summary>
    public class DeviationRuleItem : BaseRuleItem<double>
    {
        [Script("偏差值", VisibleLevel = VisibleLevel.DesignOnly)]
        [Reference("偏差值", false, ConvertType = typeof(AlarmRefConverter))]
        public object DeviationValue { get; set; }

        protected override DataCheckItems.BaseRuleItem<double> CreateChecker()
        {
            return new DataCheckItems.DeviationRuleItem { LimitValue = LimitValue, DeviationValue = DeviationValue };
        }

        public override bool Check(object value, AlarmItem alarm)
        {
            if (!TryGetNumber(value, out double number))
            {
                return false;
            }
            double deadBand = alarm != null && alarm.IsActive(this) ? (Parent as AnalogDeviationRule)?.DeadBand ?? 0 : 0;
            return Checker != null && !(Checks(number + deadBand) && Checks(number - deadBand));
        }
    }

    /// <summary>
    /// 上升变化率: raised while the change since the last value, per ROCUnitType (in percent of the
    /// last value for Percent), reaches LimitValue. One way counts only rises (Increase) or falls
    /// (Decrease); otherwise either direction.
    /// </summary>
    public class RateOfChangeRuleItem : BaseRuleItem<double>
    {
        public DataCheckItems.RateOfChangeType RateOfChangeType { get; set; } = DataCheckItems.RateOfChangeType.Absolute;

        public bool IsOneWay { get; set; }

        public DataCheckItems.RateOneWayType RateOneWayType { get; set; } = DataCheckItems.RateOneWayType.Increase;

        public DataCheckItems.ROCUnitType ROCUnitType { get; set; } = DataCheckItems.ROCUnitType.Second;

        [JsonIgnore]
        protected virtual DataCheckRules.CalculationType Comparison => DataCheckRules.CalculationType.Morethan;

        /// <summary>
        /// Seconds in one ROCUnitType.
        /// </summary>
        [JsonIgnore]
        protected double Unit => ROCUnitType == DataCheckItems.ROCUnitType.Hour ? 3600 : ROCUnitType == DataCheckItems.ROCUnitType.Minute ? 60 : 1;

        protected override DataCheckItems.BaseRuleItem<double> CreateChecker()
        {
            return new DataCheckItems.AnalogCalculatorRuleItem { LimitValue = LimitValue, CalculationType = Comparison };
        }

        public override bool Check(object value, AlarmItem alarm)
        {
            if (alarm == null || !alarm.HasLastValue || !TryGetNumber(value, out double number) || !TryGetNumber(alarm.LastValue, out double last))
            {
                return false;
            }
            double seconds = (System.DateTime.Now - alarm.LastTime).TotalSeconds;
            if (seconds <= 0 || (RateOfChangeType == DataCheckItems.RateOfChangeType.Percent && last == 0))
            {
                return alarm.IsActive(this);
            }
            double change = RateOfChangeType == DataCheckItems.RateOfChangeType.Percent ? (number - last) / System.Math.Abs(last) * 100 : number - last;
            double rate = change / seconds * Unit;
            if (IsOneWay)
            {
                rate = RateOneWayType == DataCheckItems.RateOneWayType.Decrease ? -rate : rate;
                if (rate < 0)
                {
                    return false;
                }
            }
            return Checks(System.Math.Abs(rate));
        }
    }

    /// <summary>
    /// 下降变化率: raised while the rate stays at or below LimitValue, or while the value has not
    /// changed for NoChangeLowLimit.
    /// </summary>
    public class RateOfChangeLowRuleItem : RateOfChangeRuleItem
    {
        /// <summary>
        /// 无超时变化限值: in ROCUnitType, a number or an "IO."/"Tag." path whose value counts
        /// </summary>
        [Reference("无超时变化", false, ConvertType = typeof(AlarmRefConverter))]
        public object NoChangeLowLimit { get; set; }

        [JsonIgnore]
        protected override DataCheckRules.CalculationType Comparison => DataCheckRules.CalculationType.Lessthan;

        public override bool Check(object value, AlarmItem alarm)
        {
            return base.Check(value, alarm) || IsStill(alarm);
        }

        internal bool IsStill(AlarmItem alarm)
        {
            object limit = DataCheckHelper.GetTag(Convert.ToString(NoChangeLowLimit, CultureInfo.InvariantCulture))?.Value ?? NoChangeLowLimit;
            return alarm != null && alarm.HasLastValue && TryGetNumber(limit, out double time) && (DateTime.Now - alarm.ChangedTime).TotalSeconds >= time * Unit;
        }
    }
}
