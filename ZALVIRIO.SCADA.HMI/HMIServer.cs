/*
 * Module wrapper for the HMI. It loads and saves an HMIConfig through a JSON repository and
 * reports itself running, but Start and Stop do no work beyond setting IsRunning. HMIConfig
 * declares no members, so the saved file holds no settings.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.HMI
{
    /// <summary>
    /// 画面模块：模块文件保存画面配置；画面本身在工程的画面目录中，由 HMI 服务（HMIDevService）编辑与发布
    /// </summary>
    public class HMIServer : Runner
    {
        public override string ClassType
        {
            // Built from this type's full name and module file name; assignments are ignored.
            get { return typeof(HMIServer).FullName + "," + typeof(HMIServer).Assembly.ManifestModule.Name; }
            set { }
        }

        public HMIConfig HMIConfig { get; set; }

        public override bool Init()
        {
            Status = ControllerStatus.Normal;
            return true;
        }

        /// <summary>
        /// A missing or unreadable file gives an empty configuration.
        /// </summary>
        public override bool Load(string fileName)
        {
            FileName = fileName;
            Repository = new JsonRepository(fileName);
            Repository.Load(typeof(HMIConfig));
            // The fallback keeps HMIConfig non-null, so SaveAs after Load never serializes null.
            HMIConfig = Repository.Model as HMIConfig ?? new HMIConfig();
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            Repository = new JsonRepository(fileName, HMIConfig);
            Repository.Save();
            return true;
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

    /// <summary>
    /// 画面配置
    /// </summary>
    public class HMIConfig
    {
    }
}
