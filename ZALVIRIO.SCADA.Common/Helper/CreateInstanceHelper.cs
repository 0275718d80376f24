using System;
using System.IO;
using System.Linq;
using System.Reflection;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.Common.Helper
{
    /// <summary>
    /// 按 "类型全名,程序集.dll" 创建对象
    /// </summary>
    public static class CreateInstanceHelper
    {
        public static T CreateInstance<T>(string typeAndAssembly)
        {
            if (string.IsNullOrWhiteSpace(typeAndAssembly))
            {
                return default(T);
            }
            var parts = typeAndAssembly.Split(',');
            return CreateInstance<T>(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : null);
        }

        /// <summary>
        /// Returns default when the type cannot be found, created, or is not a T.
        /// </summary>
        public static T CreateInstance<T>(string typeName, string assemblyName)
        {
            try
            {
                var type = string.IsNullOrEmpty(assemblyName) ? Type.GetType(typeName) : LoadAssembly(assemblyName)?.GetType(typeName);
                if (type == null)
                {
                    Logger.Error("无法找到类型 " + typeName + "," + assemblyName);
                    return default(T);
                }
                return Activator.CreateInstance(type) is T instance ? instance : default(T);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                return default(T);
            }
        }

        /// <summary>
        /// A loaded assembly with that module file name is used first, then the assembly of that
        /// name, then the file in the program folder.
        /// </summary>
        private static Assembly LoadAssembly(string assemblyName)
        {
            var fileName = assemblyName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) ? assemblyName : assemblyName + ".dll";
            var loaded = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => !a.IsDynamic && string.Equals(a.ManifestModule.Name, fileName, StringComparison.OrdinalIgnoreCase));
            if (loaded != null)
            {
                return loaded;
            }
            try
            {
                return Assembly.Load(Path.GetFileNameWithoutExtension(fileName));
            }
            catch (FileNotFoundException)
            {
                var path = Path.Combine(AppContext.BaseDirectory, fileName);
                return File.Exists(path) ? Assembly.LoadFrom(path) : null;
            }
        }
    }
}
