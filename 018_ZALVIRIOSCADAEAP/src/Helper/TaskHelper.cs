/*
 * Reads one value from task JSON as text. SelectToken first treats propertyName as a path, and
 * only if that finds nothing are all nested properties searched in document order for the first
 * one with exactly that name. An object or array value comes back as JSON text.
 */
using System.Linq;
using Newtonsoft.Json.Linq;

namespace ZALVIRIO.SCADA.EAP.Helper
{
    /// <summary>
    /// 任务Json读取
    /// </summary>
    public static class TaskHelper
    {
        /// <summary>
        /// propertyName 为路径（如"EquipRecipeInfo.RecipeName"）时按路径取，否则取任意层中第一个同名属性的值；没有时为null
        /// </summary>
        public static string GetJsonNodeValue(JToken jsonObj, string propertyName)
        {
            var token = jsonObj.SelectToken(propertyName)
                ?? (jsonObj as JContainer)?.Descendants().OfType<JProperty>().FirstOrDefault(p => p.Name == propertyName)?.Value;
            return token?.ToString();
        }
    }
}
