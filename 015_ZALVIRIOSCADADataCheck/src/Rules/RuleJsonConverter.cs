/*
 * Picks the concrete rule type during JSON reading from the ClassType field, creating an empty
 * instance for the five known names and leaving any other value to the base converter. Each name
 * must equal the ClassType default of its class, or saved rules of that type fall back to the base
 * behaviour.
 */
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.DataCheck.Interface;
using Newtonsoft.Json.Linq;

namespace ZALVIRIO.SCADA.DataCheck.Rules
{
    public class RuleJsonConverter : BaseJsonConverter<IDataCheckRule>
    {
        public override IDataCheckRule CreateObject(JObject jObject, System.Type objectType)
        {
            string s = jObject.GetValue("ClassType").ToString();
            switch (s)
            {
                case "AnalogLimitRule":
                    return new AnalogLimitRule();
                case "AnalogConditionRule":
                    return new AnalogConditionRule();
                case "AnalogDeviationRule":
                    return new AnalogDeviationRule();
                case "DigitalPresetRule":
                    return new DigitalPresetRule();
                case "StringPresetRule":
                    return new StringPresetRule();
                default:
                    return base.CreateObject(jObject, objectType);
            }
        }
    }
}
