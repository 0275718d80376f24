/*
 * Checks an imported calculation type value. The value must pass NotNullRule, and its text must be
 * found among the string values of the CalculationType dictionary with a key that parses as an
 * int. The dictionary is built once in the constructor and released by Dispose.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataCheck.Rules;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel.RuleItemsViewModel
{
    public class CalculationTypeRule : IRule
    {
        private readonly NotNullRule _notNullRule = new NotNullRule();
        private Dictionary<int, string> _dicDataType;


        public CalculationTypeRule()
        {
            // Maps each CalculationType member's int key to a string; IsValidValue looks up from
            // that string back to the key.
            _dicDataType = EnumHelper.ConvertEnumToDictionary<CalculationType, int, string>();
        }
        /// <summary>
        /// 合法性检查
        /// </summary>
        /// <param name="value">输入值</param>
        /// <param name="outMsg">检测失败输出信息</param>
        /// <returns>是否合法</returns>
        public bool IsValidValue(object value, out string outMsg)
        {
            outMsg = string.Empty;
            // 非空检查
            if (!_notNullRule.IsValidValue(value, out outMsg))
            {
                // The NotNullRule message is replaced by a fixed one.
                outMsg = $"数据类型值为空";
                return false;
            }
            // 枚举类型检查
            if (!int.TryParse(DictionaryHelper.GetKeyFromDicWithValue(_dicDataType, value?.ToString()).ToString(),out int result))
            {
                // Reached when the key found for the value's text does not parse as an int.
                outMsg = $"数据类型的值非法";
                return false;
            }
            return true;
        }

        public void Dispose()
        {
            // Only the dictionary reference is released.
            _dicDataType = null;
        }
    }
}
