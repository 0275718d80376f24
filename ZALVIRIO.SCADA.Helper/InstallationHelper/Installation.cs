/*
 * Edits two JSON files through Newtonsoft.Json's JObject and JArray. The first is a project file
 * whose "Modules" array lists the project's modules. The second is Modules.syscfg in the
 * application folder, the system module list. Each change loads the file, alters only the entries
 * matched by "Name", and rewrites the whole file indented. Adding a module to a project copies its
 * details from ServerHostManager.GetModuleSysInfos, so a name missing there cannot be added.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.PlugIn;

namespace ZALVIRIO.SCADA.Helper.InstallationHelper
{
    /// <summary>
    /// 工程文件（.sproj）中的模块列表：读取、加入、删除。其余内容原样保留。
    /// 系统模组列表（程序目录下的 Modules.syscfg）：安装、卸载。
    /// </summary>
    public static class Installation
    {
        /// <summary>
        /// 工程的模块；文件不存在或无法读取时为空列表
        /// </summary>
        public static List<ModuleInfo> GetProjectModulesInfo(string projectPath)
        {
            // A missing file or invalid JSON gives null here; that, or a project without a Modules
            // array, gives an empty list.
            var project = LoadProject(projectPath);
            return project?["Modules"]?.ToObject<List<ModuleInfo>>() ?? new List<ModuleInfo>();
        }

        /// <summary>
        /// 按 Modules.syscfg 的条目把模块加入工程，键为从 1 开始的位置；已在工程中或系统不认识的模块返回 false
        /// </summary>
        public static bool AddProModule(string projectPath, Dictionary<int, string> modules)
        {
            var project = LoadProject(projectPath);
            if (project == null)
            {
                return false;
            }
            // A project without a Modules array gets a new one, which is stored back into the
            // project below.
            var list = project["Modules"] as JArray ?? new JArray();
            var sysInfos = ServerHostManager.GetModuleSysInfos();
            // Entries are inserted in ascending key order, so each key is a 1-based position after
            // the earlier inserts. For example, keys 1 (X) and 3 (Y) into [A, B] give [X, A, Y,
            // B].
            foreach (var module in modules.OrderBy(m => m.Key))
            {
                // An unknown or already present module returns false before anything is saved, so
                // one bad entry drops the whole batch, including entries already inserted into the
                // in-memory list.
                if (!sysInfos.TryGetValue(module.Value, out var info) || list.Any(m => (string)m["Name"] == module.Value))
                {
                    return false;
                }
                // Only Name, DevType, RunType and FileName are copied from the system entry.
                var item = JObject.FromObject(new ModuleInfo { Name = info.Name, DevType = info.DevType, RunType = info.RunType, FileName = info.FileName });
                // A key past the end appends, and a key of 0 or less inserts at the front.
                list.Insert(System.Math.Max(0, System.Math.Min(module.Key - 1, list.Count)), item);
            }
            project["Modules"] = list;
            // The whole file is rewritten, keeping every other property of the project unchanged.
            File.WriteAllText(projectPath, project.ToString(Formatting.Indented));
            return true;
        }

        /// <summary>
        /// 从工程中删除模块；工程中没有该模块时返回 false
        /// </summary>
        public static bool DelecteProjectModules(string projectPath, string moduleName)
        {
            var project = LoadProject(projectPath);
            // A missing or invalid project file, or a project without Modules, is handled like an
            // absent module and returns false.
            var module = (project?["Modules"] as JArray)?.FirstOrDefault(m => (string)m["Name"] == moduleName);
            if (module == null)
            {
                return false;
            }
            // Remove detaches the entry from its array, so the save below writes the project
            // without it.
            module.Remove();
            File.WriteAllText(projectPath, project.ToString(Formatting.Indented));
            return true;
        }

        /// <summary>
        /// 程序目录下的系统模组列表（ServerHostManager.GetModuleSysInfos 读取的文件）
        /// </summary>
        private static string ModulesFile
        {
            get { return Path.Combine(System.AppContext.BaseDirectory, "Modules.syscfg"); }
        }

        /// <summary>
        /// 把模组登记到系统模组列表，同名的替换；列表中其余条目原样保留
        /// </summary>
        public static void InstallModules(IEnumerable<ModuleSysInfo> modules)
        {
            var list = LoadModules();
            // Null properties of ModuleSysInfo are left out of the saved JSON.
            var serializer = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            foreach (var module in modules)
            {
                // Existing entries with the same name are removed first. ToList takes the matches
                // before they are removed from the array, so a replaced module ends up at the end
                // of the list.
                list.Where(m => (string)m["Name"] == module.Name).ToList().ForEach(m => m.Remove());
                list.Add(JObject.FromObject(module, serializer));
            }
            File.WriteAllText(ModulesFile, list.ToString(Formatting.Indented));
        }

        /// <summary>
        /// 从系统模组列表删除模组（程序集文件保留）；列表中没有该模组时返回 false
        /// </summary>
        public static bool DeleteModules(string moduleName)
        {
            var list = LoadModules();
            var module = list.FirstOrDefault(m => (string)m["Name"] == moduleName);
            if (module == null)
            {
                return false;
            }
            module.Remove();
            File.WriteAllText(ModulesFile, list.ToString(Formatting.Indented));
            return true;
        }

        private static JArray LoadModules()
        {
            // A missing file reads as an empty list. A file that is not a JSON array throws to the
            // caller, unlike LoadProject.
            return File.Exists(ModulesFile) ? JArray.Parse(File.ReadAllText(ModulesFile)) : new JArray();
        }

        private static JObject LoadProject(string projectPath)
        {
            if (!File.Exists(projectPath))
            {
                return null;
            }
            // Only JSON parse errors are caught; read errors such as a locked file still throw.
            try
            {
                return JObject.Parse(File.ReadAllText(projectPath));
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
