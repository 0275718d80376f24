using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace ZALVIRIO.SCADA.Helper
{
    /// <summary>
    /// 按 "类型全名,程序集.dll" 以构造参数创建对象
    /// </summary>
    public static class ReflexHelper
    {
        /// <summary>
        /// Throws when the type is not found or has no constructor for the arguments.
        /// </summary>
        public static T GetInstance<T>(string typeAndAssembly, params object[] args)
        {
            var parts = typeAndAssembly.Split(',');
            var typeName = parts[0].Trim();
            var type = parts.Length > 1 ? LoadAssembly(parts[1].Trim()).GetType(typeName) : Type.GetType(typeName);
            if (type == null)
            {
                throw new TypeLoadException("无法找到类型 " + typeAndAssembly);
            }
            return (T)Activator.CreateInstance(type, args);
        }

        private static Assembly LoadAssembly(string assemblyName)
        {
            var name = Path.GetFileNameWithoutExtension(assemblyName);
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.Load(name);
        }
    }
}
