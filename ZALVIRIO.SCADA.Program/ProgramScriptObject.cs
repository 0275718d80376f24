using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Program
{
    /// <summary>
    /// 脚本中的 mellaria（工程的 ScriptObject）：按全名读写工程对象的属性，
    /// 如 mellaria.GetPropertyValue("Tag.Line.T1", "Value")
    /// </summary>
    public class ProgramScriptObject
    {
        public object GetPropertyValue(string fullName, string propertyName)
        {
            return GetObject(fullName).GetPropertyValue(propertyName);
        }

        /// <summary>
        /// The value is converted to the property's type when it is not of it already (a Python
        /// int written to a double tag, say).
        /// </summary>
        public void SetPropertyValue(string fullName, string propertyName, object value)
        {
            var obj = GetObject(fullName);
            var property = obj.GetType().GetProperties().FirstOrDefault(p => p.Name == propertyName && p.GetIndexParameters().Length == 0 && p.CanWrite);
            if (property == null)
            {
                throw new MissingMemberException(fullName, propertyName);
            }
            if (value != null && !property.PropertyType.IsInstanceOfType(value))
            {
                value = Convert.ChangeType(value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType, CultureInfo.InvariantCulture);
            }
            property.SetValue(obj, value);
        }

        private static IBaseObject GetObject(string fullName)
        {
            var project = ServerHostManager.GetServerHost().Project;
            if (project != null && fullName != null && project.Objects.TryGetValue(fullName, out var obj))
            {
                return obj;
            }
            throw new KeyNotFoundException("对象不存在：" + fullName);
        }
    }
}
