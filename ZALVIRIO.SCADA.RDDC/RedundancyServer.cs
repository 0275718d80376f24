using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.RDDC.Model;

namespace ZALVIRIO.SCADA.RDDC
{
    /// <summary>
    /// 冗余模块：在工程中名为 RDDC，模块文件为一个 RDDCSettings；运行时记录本机是否为主机
    /// </summary>
    public class RedundancyServer : Runner
    {
        public override string ClassType
        {
            get { return typeof(RedundancyServer).FullName + "," + typeof(RedundancyServer).Assembly.ManifestModule.Name; }
            set { }
        }

        public RedundancyServer()
        {
            ServiceManager = new ServiceManager(this);
            Command = new RDDCCommand();
        }

        [JsonIgnore]
        public RDDCSettings Settings { get; set; } = new RDDCSettings();

        [JsonIgnore]
        public ServiceManager ServiceManager { get; }

        /// <summary>
        /// 模块所在的工程
        /// </summary>
        [JsonIgnore]
        public RDDCModuleContext ModuleContext { get; } = new RDDCModuleContext();

        /// <summary>
        /// 本机当前是否为主机（提供服务的一端）
        /// </summary>
        [JsonIgnore]
        public bool IsPrimary { get; private set; }

        public override bool Init()
        {
            Status = ControllerStatus.INIT;
            return true;
        }

        /// <summary>
        /// FileName keeps the project-relative name the project gave, since the export in the
        /// configuration view joins it to another project folder.
        /// </summary>
        public override bool Load(string fileName)
        {
            if (string.IsNullOrEmpty(FileName))
            {
                FileName = fileName;
            }
            Repository = new JsonRepository(fileName);
            Repository.Load(typeof(RDDCSettings));
            // 文件不存在或无法读取时使用默认配置
            Settings = Repository.Model as RDDCSettings ?? new RDDCSettings();
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            return Save(fileName, Settings);
        }

        /// <summary>
        /// Without redundancy the runtime is the only one, so it is the primary; with it, the
        /// default primary setting decides.
        /// </summary>
        public override bool Start()
        {
            IsPrimary = !Settings.Enabled || Settings.ProvidedServices.DefaultPrimary;
            IsRunning = true;
            Status = ControllerStatus.Running;
            if (Settings.Enabled)
            {
                ServiceManager.Start();
            }
            return true;
        }

        public override bool Stop()
        {
            ServiceManager.Stop();
            IsRunning = false;
            Status = ControllerStatus.Stopped;
            return true;
        }

        public override bool Exit()
        {
            return Stop();
        }

        /// <summary>
        /// 强制冗余切换：主机转为备机，备机转为主机。冗余未启用或模块未运行时不切换，返回 false
        /// </summary>
        public bool Switch()
        {
            if (!Settings.Enabled || !IsRunning)
            {
                return false;
            }
            IsPrimary = !IsPrimary;
            return true;
        }
    }

    /// <summary>
    /// 模块运行环境
    /// </summary>
    public class RDDCModuleContext
    {
        public IProject Host
        {
            get { return ServerHostManager.GetServerHost()?.Project; }
        }
    }
}
