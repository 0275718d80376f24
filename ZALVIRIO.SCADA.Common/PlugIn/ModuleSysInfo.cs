/*
 * Describes one entry of the program's module catalogue. ServerHostManager reads a list of these
 * from Modules.syscfg and keys it by Name. ProjectInfo splits the entries by whether
 * DependencyModules is empty.
 */
namespace ZALVIRIO.SCADA.Common.PlugIn
{
    /// <summary>
    /// 系统支持的模块（Modules.syscfg）
    /// </summary>
    public class ModuleSysInfo
    {
        /// <summary>
        /// This is the dictionary key in GetModuleSysInfos, and when a name repeats, the first
        /// entry keeps it.
        /// </summary>
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string DevType { get; set; }

        /// <summary>
        /// 运行服务类型，加入工程时写入模块条目
        /// </summary>
        public string RunType { get; set; }

        /// <summary>
        /// 模块文件，相对于工程目录，加入工程时写入模块条目
        /// </summary>
        public string FileName { get; set; }

        public string InfoType { get; set; }

        public string ImageFileName { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// 依赖的模块名
        /// </summary>
        public string DependencyModules { get; set; }
    }
}
