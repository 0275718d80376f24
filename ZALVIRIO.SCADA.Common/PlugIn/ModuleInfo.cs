namespace ZALVIRIO.SCADA.Common.PlugIn
{
    /// <summary>
    /// 工程中的一个模块
    /// </summary>
    public class ModuleInfo
    {
        public string Name { get; set; }

        /// <summary>
        /// 配置界面类型，"类型全名,程序集.dll"
        /// </summary>
        public string DevType { get; set; }

        /// <summary>
        /// 运行服务类型，"类型全名,程序集.dll"
        /// </summary>
        public string RunType { get; set; }

        /// <summary>
        /// 模块文件，相对于工程目录
        /// </summary>
        public string FileName { get; set; }
    }
}
