/*
 * A rule item over bool values, stored under ClassType "DigitagChangedRuleItem". Its Check takes a
 * per-instance lock and returns false for every input, and Start and Stop do nothing.
 */
using ZALVIRIO.SCADA.Common;


namespace ZALVIRIO.SCADA.DataCheck.Rules.RuleItems
{
    /// <summary>
    /// 数字量变位校验
    /// </summary>
	public class DigitagChangedRuleItem : BaseRuleItem<bool>
	{
        private object _checkLock = new object();
        public override bool Check(object value, DataCheckItem alarm)
        {
            lock (_checkLock)
            {

                return false;
            }

        }

        public override string  ClassType 
        {
	        get;
	        set;
	    } = "DigitagChangedRuleItem";

        public override void Start()
        {

        }

        public override void Stop()
        {

        }
    }
}
