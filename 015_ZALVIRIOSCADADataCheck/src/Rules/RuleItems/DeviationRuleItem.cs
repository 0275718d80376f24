/*
 * Checks that a numeric value lies within a band around a reference value. A value passes when it
 * lies from Value minus Dvalue to Value plus Dvalue, inclusive. Start resolves both numbers from
 * configuration: LimitValue and DeviationValue may each be a number or a tag path, and a path is
 * read from the linked real tag. A failed lookup or parse switches the item off through Enable.
 * Only the reference tag is subscribed, so its later changes update Value and call Recheck, while
 * the deviation is read once at Start.
 */
using System;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.DataCheck.Helper;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.DataCheck.Rules.RuleItems
{
	public class DeviationRuleItem : BaseRuleItem<double>
	{
        /// <summary>
        /// Raw configured deviation, a number or a tag path; it is turned into Dvalue only when
        /// Start runs.
        /// </summary>
        private object _deviationValue;
        public DeviationRuleItem()
        {
        }

        /// <summary>
        /// Resolved from DeviationValue at Start; its value is read once and no handler is attached
        /// to it.
        /// </summary>
        [JsonIgnore]
        public ITag DeviationLinkTag
        {
            get;
            set;
        }

        /// <summary>
        /// Half-width of the accepted band, set by Start; a negative Dvalue leaves the band empty,
        /// so every value fails.
        /// </summary>
        [JsonIgnore]
        public double Dvalue { get; set; }

        [Script("偏差值", VisibleLevel = default(VisibleLevel))]
        [Reference("偏差值", false, ConvertType = typeof(DataCheckRefConverter))]
        public object DeviationValue
        {
            get { return _deviationValue; }

            set
            {
                if (!Equals(_deviationValue, value))
                {
                    _deviationValue = value;
                }
            }
        }

        #region IDataChcekRule 校验规则
        public override bool Check(object value, DataCheckItem alarm)
        {
            try
            {
                // A null value converts to 0, and non-numeric text throws and is caught as a
                // failed check; with the defaults, 95 passes and 111 fails.
                double v = Convert.ToDouble(value);

                if (v >= Value - Dvalue && v <= Value + Dvalue)
                {
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                Logger.WarnException(exception);
                return false;
            }
        }
        #endregion
        private void TagValueChanged(object sender, TagChangedEventArgs e)
        {
            // Configuration-type events are skipped, so only runtime value changes move the
            // reference.
            if (ValueChangedType.Configuration == e.EventType)
                return;

            double tagValue;
            // Non-numeric updates leave Value unchanged and skip Recheck.
            if(double.TryParse(e.Value.ToString(), out tagValue))
            {
                Value = tagValue;
                Recheck();
            }
        }

        private void UpdataValue()
        {
          
        }

        private void UpdataDeviationValue()
        {

        }

        public override void Start()
        {
            try
            {
                // A null LimitValue throws here; the exception is caught below and logged, and
                // the item is switched off.
                if(LimitValue.ToString().StartsWith("IO") || LimitValue.ToString().StartsWith("Tag"))
                {
                    // The prefix test is looser than the reference converter's: any text starting
                    // with "IO" or "Tag" is looked up as a path.
                    LinkTag = DataCheckHelper.GetTag(LimitValue.ToString());
                    if(LinkTag!=null&&LinkTag is IRealTag)
                    {
                        // The current value is read first, because the handler only sees later
                        // changes.
                        Value = Convert.ToDouble(LinkTag.Value);
                        // Calling Start again without Stop adds a second subscription, so each
                        // change would be handled twice.
                        LinkTag.ValueChanged += TagValueChanged;
                    }
                    else
                    {
                        Enable = false;
                        Logger.Warn(string.Format("{0} is not exist",LimitValue.ToString()));
                    }
                }
                else
                {
                    double dvalue;
                    // A plain number such as the default 100 is parsed here into Value 100.
                    if(double.TryParse(LimitValue.ToString(),out dvalue))
                    {
                        Value = dvalue;
                    }
                    else
                    {
                        Enable = false;
                        Logger.Warn(string.Format("{0} converter limit value error", Name));
                    }
                }
                // A null DeviationValue throws here and is caught below, which disables the item;
                // a failure above does not stop this part from running.
                if (DeviationValue.ToString().StartsWith("IO") || DeviationValue.ToString().StartsWith("Tag"))
                {
                    DeviationLinkTag = DataCheckHelper.GetTag(DeviationValue.ToString());
                    if (DeviationLinkTag != null && DeviationLinkTag is IRealTag)
                    {
                        // The value is read once, so later changes to this tag do not affect
                        // Dvalue until Start runs again.
                        Dvalue = Convert.ToDouble(DeviationLinkTag.Value);
                    }
                    else
                    {
                        Enable = false;
                        Logger.Warn(string.Format("{0} link tag is not exist",DeviationValue.ToString()));
                    }
                }
                else
                {
                    double dvalue;
                    if (double.TryParse(DeviationValue.ToString(), out dvalue))
                    {
                        Dvalue = dvalue;
                    }
                    else
                    {
                        Enable = false;
                        Logger.Warn(string.Format("converter limit value error", Name));
                    }
                }
            }
            catch(Exception exception)
            {
                // Anything already assigned before the exception, such as Value, stays as it was.
                Enable = false;
                Logger.WarnException(exception);
            }
        }

        public override void Stop()
        {
            if(null != LinkTag)
            {
                // The handler is detached before the reference is cleared; otherwise it would stay
                // attached to the tag.
                LinkTag.ValueChanged -= TagValueChanged;
                LinkTag = null;
            }

            if(null != DeviationLinkTag)
            {
                DeviationLinkTag = null;
            }
        }

        /// <summary>
        /// The default matches the name that RuleItemJsonConverter uses to recreate this class from
        /// JSON.
        /// </summary>
        public override string  ClassType 
        {
	        get;
	        set;
	    } = "DeviationRuleItem";
    }
}
