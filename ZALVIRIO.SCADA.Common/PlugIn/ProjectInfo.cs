using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.Common.PlugIn
{
    /// <summary>
    /// 工程文件（.sproj）内容
    /// </summary>
    public class ProjectInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public DateTime ModifyTime { get; set; }

        public List<ModuleInfo> Modules { get; set; } = new List<ModuleInfo>();
    }
}
