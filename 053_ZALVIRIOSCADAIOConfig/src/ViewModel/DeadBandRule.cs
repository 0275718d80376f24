/*
 * Validates a dead-band cell. A value the not-null check rejects passes as empty, the literal
 * "N/A" passes, and anything else must parse as a double of zero or more. Exceptions are logged
 * and give false.
 */
using System;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class DeadBandRule : IRule,IDisposable
    {
        private NotNullRule _notNullRule=new NotNullRule();        
        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;
            try
            {
                if (_notNullRule.IsValidValue(value, out outMsg))
                {
                    if (value.ToString() == "N/A")
                        return true;
                    double val;
                    // For example, "0.5" and "0" pass, while "-1" and "abc" fail with the
                    // dead-band message. Parsing uses Double.TryParse with the current culture.
                    if (!Double.TryParse(value.ToString(), out val) || val < 0)
                    {
                        outMsg = string.Format("死区非法");
                        return false;
                    }
                }
                
            // Both accepted numbers and empty values exit here, so an empty cell returns true with
            // the not-null check's message left in outMsg.
            return true;
            }
            catch (Exception err)
            {
                Logger.Exception(err);
                return false;
            }
        }

        public void Dispose()
        {
            _notNullRule = null;
        }
    }
}
