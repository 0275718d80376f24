/*
 * Loads an assembly from disk and creates an instance of a named type by reflection, returning
 * default(T) instead of throwing. The file is looked for in the current working directory, then in
 * its Lib, Drives and Modules subfolders, and the first match wins. The two convenience overloads
 * build the full type name and the assembly name. They then delegate to the main overload, which
 * loads, constructs and logs failures.
 */
using System;
using System.IO;
using System.Reflection;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.UICore.Project.View
{
    public static class CreateInstanceHelper
    {
        /// <summary>
        /// Search list created on first use. GetDllPaths returns the same instance every time, so a
        /// caller that edits it changes later searches.
        /// </summary>
        private static System.Collections.Generic.List<string> _dllPaths;

        public static System.Collections.Generic.List<string> GetDllPaths()
        {
            return _dllPaths ?? (_dllPaths = new System.Collections.Generic.List<string>
            {
                "Lib",
                "Drives",
                "Modules"
            });
        }

        /// <summary>
        /// 利用反射创建对象
        /// </summary>
        /// <typeparam name="T">返回对象类型</typeparam>
        /// <param name="fullName">Namespace + ClassName</param>
        /// <param name="assemblyName">dll</param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static T CreateInstance<T>(string fullName, string assemblyName, object[] args)
        {
            try
            {
                var dllPath = Path.Combine(Environment.CurrentDirectory, assemblyName);
                if (!File.Exists(dllPath))
                {
                    // The search stops at the first subfolder holding the file. If none has it,
                    // dllPath is left at the Modules candidate.
                    foreach (var pathItem in GetDllPaths())
                    {
                        dllPath = Path.Combine(Environment.CurrentDirectory, pathItem, assemblyName);
                        if (File.Exists(dllPath))
                        {
                            break;
                        }
                    }
                }

                if (!File.Exists(dllPath))
                {
                    // A missing file is only logged here. LoadFrom below then throws, and the
                    // catch returns default(T).
                    Logger.Error($@"{assemblyName} 文件找不到");
                }

                var ass = Assembly.LoadFrom(dllPath);
                // Only public instance constructors matching args are considered. An unknown type
                // name makes CreateInstance return null. A created object not assignable to T
                // raises an invalid cast, which the catch turns into default(T).
                return (T) ass.CreateInstance(
                    typeName: fullName,
                    ignoreCase: false,
                    bindingAttr: BindingFlags.Default | BindingFlags.Public | BindingFlags.Instance,
                    binder: null,
                    args: args,
                    culture: null,
                    activationAttributes: null);
            }
            catch (Exception ex)
            {
                Logger.ErrorException(ex);
                return default(T);
            }
        }

        /// <summary>
        /// 创建对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="assemblyName"></param>
        /// <param name="nameSpace"></param>
        /// <param name="className"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static T CreateInstance<T>(string assemblyName, string nameSpace, string className, object[] args)
        {
            // Example: namespace "A.B" and class "C" give the type name "A.B.C".
            return CreateInstance<T>($@"{nameSpace}.{className}", assemblyName, args);
        }

        /// <summary>
        /// 创建对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="assemblyQualifiedName"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public static T CreateInstance<T>(string assemblyQualifiedName, object[] args)
        {
            try
            {
                // Only the first two comma parts are used, so "Ns.Type, Asm.dll, Version=..."
                // gives type "Ns.Type" and assembly "Asm.dll" with surrounding spaces trimmed.
                var fullName = assemblyQualifiedName.Split(',')[0].Trim();
                var assemblyName = assemblyQualifiedName.Split(',')[1].Trim();
                return CreateInstance<T>(fullName, assemblyName, args);
            }
            catch (Exception)
            {
                // A string without a comma fails on the second index and lands here without being
                // logged, unlike failures in the main overload.
                return default(T);
            }
        }
    }
}
