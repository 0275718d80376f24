using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Common;

namespace ZALVIRIO.SCADA.IOTService
{
    /// <summary>
    /// IOT服务模块：模块文件（Modules/IOTService.scfg）保存目标服务器、实体与迁移来的上报点
    /// </summary>
    public class IOTServiceManage : Runner
    {
        public TargetServerConfig ServerConfig { get; set; } = new TargetServerConfig();

        public List<EntityEto> Entitys { get; set; } = new List<EntityEto>();

        /// <summary>
        /// 由互联互通迁移来的实体及属性上报方式（Id、Name、Properties[Id, Name, LinkTag, ReportMode]），按原样保存
        /// </summary>
        public JArray PropertyUpdataModel { get; set; } = new JArray();

        /// <summary>
        /// A missing file leaves the defaults.
        /// </summary>
        public override bool Load(string fileName)
        {
            if (string.IsNullOrEmpty(FileName))
            {
                FileName = fileName;
            }
            if (File.Exists(fileName))
            {
                var json = JObject.Parse(File.ReadAllText(fileName));
                ClassType = json["ClassType"]?.ToString();
                Description = json["Description"]?.ToString();
                ServerConfig = json["ServerConfig"]?.ToObject<TargetServerConfig>() ?? new TargetServerConfig();
                Entitys = json["Entitys"]?.ToObject<List<EntityEto>>() ?? new List<EntityEto>();
                PropertyUpdataModel = json["PropertyUpdataModel"] as JArray ?? new JArray();
            }
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            var json = new JObject
            {
                ["ClassType"] = ClassType,
                ["Description"] = Description,
                ["Entitys"] = JArray.FromObject(Entitys ?? new List<EntityEto>()),
                ["Name"] = Name,
                ["PropertyUpdataModel"] = PropertyUpdataModel ?? new JArray(),
                ["ServerConfig"] = JObject.FromObject(ServerConfig ?? new TargetServerConfig())
            };
            File.WriteAllText(fileName, json.ToString(Formatting.Indented));
            return true;
        }

        public override bool Init()
        {
            Status = ControllerStatus.Normal;
            return true;
        }

        public override bool Start()
        {
            IsRunning = true;
            Status = ControllerStatus.Running;
            return true;
        }

        public override bool Stop()
        {
            IsRunning = false;
            Status = ControllerStatus.Stopped;
            return true;
        }

        public override bool Exit()
        {
            return Stop();
        }
    }
}
