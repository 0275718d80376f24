namespace ZALVIRIO.SCADA.DataCheck.Rules.RuleItems
{
    using System;

    using Interface;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using ZALVIRIO.SCADA.Common.Repository;

    /// <summary>
    /// Picks the concrete rule-item class to create while reading JSON from the object's
    /// "ClassType" property. Each listed name maps to the shown class whose ClassType default is
    /// that same string, and any other name falls back to the base converter. Renaming a ClassType
    /// default requires changing the matching case here. A JSON object without ClassType makes
    /// GetValue return null and the ToString call throw.
    /// </summary>
    public class RuleItemJsonConverter : BaseJsonConverter<IRuleItem>
    {
        public override IRuleItem CreateObject(JObject jObject, Type objectType)
        {
            switch (jObject.GetValue("ClassType").ToString())
            {
                case "AnalogCalculatorRuleItem":
                    return new AnalogCalculatorRuleItem();
                case "DeviationRuleItem":
                    return new DeviationRuleItem();
                case "DigitalCalculatorRuleItem":
                    return new DigitalCalculatorRuleItem();
                case "StringCalculatorRuleItem":
                    return new StringCalculatorRuleItem();
                case "DigitagChangedRuleItem":
                    return new DigitagChangedRuleItem();
                default:
                    return base.CreateObject(jObject, objectType);
            }
        }
    }
}
