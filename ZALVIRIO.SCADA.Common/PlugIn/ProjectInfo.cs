/*
 * Holds what a project file lists: name, description, last save time and modules. Its static
 * helpers sort the program's module catalogue into system and custom entries by testing whether
 * DependencyModules is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.Common.PlugIn
{
    /// <summary>
    /// 工程文件（.sproj）内容
    /// </summary>
    public class ProjectInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Project.Save and ServerHost.CreateProject set this to the current time before writing.
        /// </summary>
        public DateTime ModifyTime { get; set; }

        public List<ModuleInfo> Modules { get; set; } = new List<ModuleInfo>();

        /// <summary>
        /// 系统模块：Modules.syscfg 中不依赖其他模块的条目
        /// </summary>
        public static List<ModuleSysInfo> GetSystemPlugIns()
        {
            // Each call reads Modules.syscfg again, and this test is the exact opposite of the
            // custom one, so every catalogue entry falls in exactly one of the two lists.
            return ServerHostManager.GetModuleSysInfos().Values.Where(m => string.IsNullOrEmpty(m.DependencyModules)).ToList();
        }

        /// <summary>
        /// 自定义模块：Modules.syscfg 中写明依赖模块（DependencyModules，"null" 表示无依赖）的条目
        /// </summary>
        public static List<ModuleSysInfo> GetCustomPlugIns()
        {
            return ServerHostManager.GetModuleSysInfos().Values.Where(m => !string.IsNullOrEmpty(m.DependencyModules)).ToList();
        }
    }
}
