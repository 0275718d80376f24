/*
 * Picks the concrete class for a JSON object from its ClassType value. It falls back to the base
 * converter when ClassType is missing or matches no type.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.DataService
{
    /// <summary>
    /// 按 ClassType（类名，或 "类型全名,程序集.dll"）创建数据服务的具体对象
    /// </summary>
    public class DataServiceJsonConverter<T> : BaseJsonConverter<T>
    {
        public override T CreateObject(JObject jObject, Type objectType)
        {
            var classType = jObject["ClassType"]?.ToString();
            if (!string.IsNullOrEmpty(classType))
            {
                // Only the part before the first comma is kept, so "A.B,C.dll" is looked up as
                // "A.B".
                var typeName = classType.Split(',')[0].Trim();
                // Only concrete types in the assembly that declares T, and assignable to the
                // requested type, are searched. A type matches by either short name or full name.
                var type = typeof(T).Assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract && objectType.IsAssignableFrom(t)
                    && (t.Name == typeName || t.FullName == typeName));
                if (type != null)
                {
                    return (T)Activator.CreateInstance(type);
                }
            }
            return base.CreateObject(jObject, objectType);
        }
    }
}
