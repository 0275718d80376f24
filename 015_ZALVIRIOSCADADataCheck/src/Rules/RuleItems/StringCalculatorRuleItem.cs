/*
 * Checks whether a value, taken as text, equals an expected string. Start copies LimitValue's text
 * into Value, and a null LimitValue gives an empty string. On a runtime change of LinkTag,
 * TagValueChanged copies the tag's text into Value and calls Recheck, while configuration events
 * are ignored.
 */
using System;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.DataCheck.Rules.RuleItems
{
    public class StringCalculatorRuleItem : BaseRuleItem<string>
    {
        private object _checkLock = new object();
        public override void Start()
        {
            Value = Convert.ToString(LimitValue);
        }

        public override void Stop()
        {
            if(null != LinkTag)
                LinkTag.ValueChanged -= TagValueChanged;

            LinkTag = null;
        }

        private void TagValueChanged(object sender, TagChangedEventArgs e)
        {
            if (ValueChangedType.Configuration == e.EventType)
                return;
            Value = Convert.ToString(e.Value);
            Recheck();
        }

        public override bool Check(object value, DataCheckItem alarm)
        {
            lock (_checkLock)
            {
                // The comparison is ordinal and case-sensitive, and a null value becomes an empty
                // string, so "abc" does not match "ABC".
                if (Convert.ToString(value) == Value)
                {
                    return true;
                }
                return false;
            }
        }


        public override string  ClassType 
        {
	        get;
	        set;
	    } = "StringCalculatorRuleItem";
    }
}
