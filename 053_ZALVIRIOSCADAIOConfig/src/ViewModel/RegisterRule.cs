/*
 * Validates and converts register cells against a dictionary the caller passes to each instance.
 * Convert maps a key to its value, and ConvertBack maps a value back to its key through the same
 * reverse lookup the rule uses. The rule accepts a value only when that lookup yields a non-blank
 * key. Converter exceptions are logged and give null.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
     public class RegisterRule : IRule, IDisposable
    {
        private Dictionary<string, string> _dicRegister;
        /// <summary>
        /// The dictionary reference is stored, not copied, so later changes made by the caller are
        /// seen here.
        /// </summary>
        public RegisterRule(Dictionary<string, string> dicRegister)
        {
            _dicRegister = dicRegister;
        }

        public bool IsValidValue(object value, out string outMsg)
        {
           outMsg = string.Empty;
            if (value == null)
            {
                outMsg = string.Format("寄存器信息为空");
                return false;
            }
            // Reverse lookup by the cell's string. The result is turned into a string for the
            // blank test below.
            var tmpstr= _dicRegister.GetKeyFromDicWithValue(value.ToString());

            // IsNullOrWhiteSpace alone already covers empty keys, so a key of " " is rejected as
            // well as an empty one.
            if (string.IsNullOrEmpty(tmpstr.ToString()) || string.IsNullOrWhiteSpace(tmpstr.ToString()))
            {
                outMsg = string.Format("寄存器信息非法");
                return false;
            }
            return true;

        }

        public void Dispose()
        {
            // Dispose clears only this instance's reference and leaves the caller's dictionary as
            // it is.
            _dicRegister = null;
        }
    }
    public class RegisterConverter : IExcelConverter, IDisposable
    {
        private Dictionary<string, string> _dicRegister;
        public RegisterConverter(Dictionary<string, string> dicRegister)
        {
            _dicRegister = dicRegister;
        }

        public object Convert(object value)
        {
            try
            {
                 if (value == null)
                {
                    return null;
                }
                else
                {
                    // Forward direction: a string that is not a key gives null rather than the raw
                    // value.
                    if (_dicRegister.ContainsKey(value.ToString()))
                    {
                        return _dicRegister[value.ToString()];
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception err)
            {
                
                Logger.Exception(err);
            }
            // Reached only after an exception has been logged.
            return null;
        }

        public object ConvertBack(object value)
        {

            try
            {
               

                if (value == null)
                {
                    return null;
                }
                else
                {                   
                    // Reverse direction, the same lookup RegisterRule.IsValidValue relies on.
                    return _dicRegister.GetKeyFromDicWithValue(value.ToString());

                }
            }
            catch (Exception err)
            {
                
                Logger.Exception(err);
            }
            return null;


        }

        public void Dispose()
        {
            _dicRegister = null;
        }
    }
}
