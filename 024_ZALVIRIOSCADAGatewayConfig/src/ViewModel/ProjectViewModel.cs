using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    /// <summary>
    /// 工程部分的数据模型
    /// </summary>
    public class SprojModel
    {
        /// <summary>
        /// Project information described by a manifest. Version, mode, state and other fields are
        /// kept as plain strings.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 创建者
        /// </summary>
        public string Creator { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime ModifyTime { get; set; }

        /// <summary>
        /// 修改者
        /// </summary>
        public string Modifier { get; set; }

        /// <summary>
        /// 工程版本号
        /// </summary>
        public string ProjVersion { get; set; }

        /// <summary>
        /// 产品版本号
        /// </summary>
        public string ProductVersion { get; set; }

        /// <summary>
        /// 工程Guid
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// 工程模式
        /// </summary>
        public string ProjectMode { get; set; }

        /// <summary>
        /// 工程状态
        /// </summary>
        public string ProjectState { get; set; }

        /// <summary>
        /// 工程密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 工程描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 工程中的各个模块
        /// </summary>
        public List<Module> Modules { get; set; }
    }

    /// <summary>
    /// manifest中的每一个模块所含有的信息
    /// </summary>
    public class Module
    {
        /// <summary>
        /// One module entry in the manifest. IsEnable and RunType are strings, not bool or enum
        /// values.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 是否在机器上运行，是否启动隔离
        /// </summary>
        public string IsEnable { get; set; }
        /// <summary>
        /// 假如启动隔离，在另外一个exe上运行还是在一个exe上运行
        /// </summary>
        public string RunType { get; set; }
        /// <summary>
        /// 运行目标 通道设备 runner
        /// </summary>
        public string DevType { get; set; }
        public string Version { get; set; }
        public string ContextType { get; set; }

        /// <summary>
        /// 是否提交配置，是否只是为了启动服务器
        /// </summary>
        public int RunMode { get; set; }
        public string FileName { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// 启动顺序
        /// </summary>
        public int RunIndex { get; set; }

    }
}
