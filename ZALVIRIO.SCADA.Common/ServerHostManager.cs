using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.Server;

namespace ZALVIRIO.SCADA.Common
{
    /// <summary>
    /// 服务宿主与工程记录。当前工程与默认工程保存在系统配置中。
    /// </summary>
    public static class ServerHostManager
    {
        /// <summary>
        /// The one server host of the process, created on first use; its Project is null until a
        /// project is loaded.
        /// </summary>
        public static ServerHost GetServerHost()
        {
            return ServerHost.Instance;
        }

        private static ProjectConfig ProjectConfig
        {
            get { return SystemConfigService.GetInstance().SystemConfig.ProjectConfig; }
        }

        private static void SaveConfig()
        {
            var service = SystemConfigService.GetInstance();
            service.Save(service.SystemConfig);
        }

        public static string GetCurrentProject()
        {
            return ProjectConfig.CurrentProject ?? string.Empty;
        }

        public static void SetCurrentProject(string projectFile)
        {
            ProjectConfig.CurrentProject = projectFile;
            SaveConfig();
        }

        public static string GetDefaultProject()
        {
            return ProjectConfig.DefaultProject ?? string.Empty;
        }

        public static void SetDefaultProject(string projectFile)
        {
            ProjectConfig.DefaultProject = projectFile;
            SaveConfig();
        }

        /// <summary>
        /// The current project when one is set, else the default project.
        /// </summary>
        public static string GetStartupProject()
        {
            var current = GetCurrentProject();
            return string.IsNullOrEmpty(current) ? GetDefaultProject() : current;
        }

        /// <summary>
        /// 程序目录下的示例工程
        /// </summary>
        public static string GetDemoProject()
        {
            return Path.Combine(AppContext.BaseDirectory, "Demo", "Demo.sproj");
        }

        /// <summary>
        /// The modules listed in Modules.syscfg in the program folder, by name; empty when the
        /// file is missing.
        /// </summary>
        public static Dictionary<string, ModuleSysInfo> GetModuleSysInfos()
        {
            var repository = new JsonRepository(Path.Combine(AppContext.BaseDirectory, "Modules.syscfg"));
            repository.Load(typeof(List<ModuleSysInfo>));
            var infos = repository.Model as List<ModuleSysInfo> ?? new List<ModuleSysInfo>();
            return infos.GroupBy(info => info.Name).ToDictionary(group => group.Key, group => group.First());
        }
    }
}
