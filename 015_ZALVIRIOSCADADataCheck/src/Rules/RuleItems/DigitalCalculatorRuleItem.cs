/*
 * Checks a value against a fixed on or off state. Start derives the expected state from Name
 * alone, true only for exactly "On". Check turns the value into text and parses it as a boolean.
 */
using System;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;


namespace ZALVIRIO.SCADA.DataCheck.Rules.RuleItems
{
	public class DigitalCalculatorRuleItem : BaseRuleItem<bool>
    {
        private object _checkLock = new object();
        public override void Start()
        {
            Value = Equals(Name, "On");
        }

        public override void Stop()
        {

        }

        private void TagValueChanged(object sender, TagChangedEventArgs e)
        {
        }

        public override bool Check(object value, DataCheckItem alarm)
        {
            lock (_checkLock)
            {
                bool bvalue;
                // bool.TryParse accepts "True" or "false" in any case, but numbers such as 1 fail
                // to parse and give false; a true value yields "True" and matches an "On" item.
                if (bool.TryParse(Convert.ToString(value), out bvalue) && Value == bvalue)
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
	    } = "DigitalCalculatorRuleItem";
    }
}
