/*
 * Project module for the edge gateway node. It loads an EdgeConfig from its own JSON file and
 * writes it back through SaveAs. Start and Stop only flip IsRunning, Exit is Stop, and Init only
 * sets the INIT status.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.EdgeGateway
{
    /// <summary>
    /// API网关节点模块：在工程对象表中名为 Edge，模块文件为一个 EdgeConfig
    /// </summary>
    public class Edge : Runner
    {
        public override string ClassType
        {
            // Full type name, a comma, then the module file name of this assembly. The empty
            // setter discards any assigned value, so the value is fixed by the type.
            get { return typeof(Edge).FullName + "," + typeof(Edge).Assembly.ManifestModule.Name; }
            set { }
        }

        /// <summary>
        /// Left out of the runner's JSON; the config is kept in the module's own file through Load
        /// and SaveAs.
        /// </summary>
        [JsonIgnore]
        public EdgeConfig Config { get; set; } = new EdgeConfig();

        public override bool Init()
        {
            Status = ControllerStatus.INIT;
            return true;
        }

        public override bool Load(string fileName)
        {
            FileName = fileName;
            // A new repository for each load, bound to the given file name, which SaveAs can later
            // replace.
            Repository = new JsonRepository(FileName);
            Repository.Load(typeof(EdgeConfig));
            // 文件不存在或无法读取时使用默认配置
            Config = Repository.Model as EdgeConfig ?? new EdgeConfig();
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            return Save(fileName, Config);
        }

        public override bool Start()
        {
            IsRunning = true;
            return true;
        }

        public override bool Stop()
        {
            IsRunning = false;
            return true;
        }

        public override bool Exit()
        {
            return Stop();
        }
    }
}
