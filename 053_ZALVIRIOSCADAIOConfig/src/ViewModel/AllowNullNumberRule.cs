/*
 * Accepts a cell value in one of two ways: the not-null check rejects it and it passes as empty,
 * or it passes the number check. Any exception is logged and reported as invalid.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using System;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    /// <summary>
    /// 允许为空的数字规则
    /// </summary>
    public class AllowNullNumberRule : IRule, IDisposable
    {
        private NotNullRule _notNullRule = new NotNullRule();
        private NumberRule _numberRule=new NumberRule();

        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;
            try
            {
                // On this path the number check overwrites outMsg. On the empty path the method
                // returns true, and outMsg still holds whatever the not-null check wrote.
                if (_notNullRule.IsValidValue(value, out outMsg) )//值不为空
                {
                    return _numberRule.IsValidValue(value, out outMsg);
                }
                else
                return true;
            }
            catch (Exception err)
            {
                Logger.Exception(err);
                return false;
            }
        }

        /// <summary>
        /// Dispose only drops the references, so IsValidValue must not be called afterwards.
        /// </summary>
        public void Dispose()
        {
            _notNullRule = null;
            _numberRule = null;
        }
    }
}
