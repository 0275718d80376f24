/*
 * Runs the IOT service module. It persists the target server settings, platform entities and
 * migrated report definitions in one JSON file, and while started keeps one MQTT GroupLink that
 * publishes the linked tag values. Start builds the link from the current settings only when the
 * server is enabled, and Stop discards it, so changes to entities or settings take effect at the
 * next Start.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataService.Mqtt;
using ZALVIRIO.SCADA.DataService.Templates;

namespace ZALVIRIO.SCADA.IOTService
{
    /// <summary>
    /// IOT服务模块：模块文件（Modules/IOTService.scfg）保存目标服务器、实体与迁移来的上报点
    /// </summary>
    public class IOTServiceManage : Runner
    {
        /// <summary>
        /// Null while stopped or disabled; it is set only between a Start with ServerConfig.Enable
        /// and the next Stop.
        /// </summary>
        private GroupLink _link;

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
                // Each section is read on its own, so a missing key falls back to its default
                // instead of failing the whole load.
                var json = JObject.Parse(File.ReadAllText(fileName));
                ClassType = json["ClassType"]?.ToString();
                Description = json["Description"]?.ToString();
                ServerConfig = json["ServerConfig"]?.ToObject<TargetServerConfig>() ?? new TargetServerConfig();
                Entitys = json["Entitys"]?.ToObject<List<EntityEto>>() ?? new List<EntityEto>();
                // A PropertyUpdataModel that isn't a JSON array is replaced by an empty one.
                PropertyUpdataModel = json["PropertyUpdataModel"] as JArray ?? new JArray();
            }
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(fileName)));
            // Null collections and config are written as empty ones, so a later Load finds these
            // keys filled.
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
            // The _link check keeps a second Start from opening another connection. IsRunning and
            // Status still become running when the server is disabled and no link exists.
            if (ServerConfig.Enable && _link == null)
            {
                _link = CreateLink();
                _link.Start();
            }
            IsRunning = true;
            Status = ControllerStatus.Running;
            return true;
        }

        public override bool Stop()
        {
            _link?.Stop();
            // Dropping the link makes the next Start build a fresh one from the current
            // configuration.
            _link = null;
            IsRunning = false;
            Status = ControllerStatus.Stopped;
            return true;
        }

        public override bool Exit()
        {
            return Stop();
        }

        /// <summary>
        /// The properties of Entitys (TagPath, DispatcherConfig) and of PropertyUpdataModel (LinkTag,
        /// ReportMode) as the items of an MQTT data link to MqttServer:MqttPort: each reports
        /// {"id": entity, "reporter": Reporter, property id: value} on "GatewaySN/entity".
        /// </summary>
        private GroupLink CreateLink()
        {
            var config = ServerConfig;
            var link = new GroupLink { Name = "IOTService", LinkConfig = new MqttLinkConfig { Ip = config.MqttServer, Port = config.MqttPort,
                ClientId = config.MqttID, BrokerCount = config.MqttAccount, BrokerPassword = config.MqttPassword } };
            var group = new BaseDataServiceGroup { Name = "Entitys" };
            link.Groups.Add(group);
            // Properties of Entitys come first, then those of the migrated entries, whose LinkTag
            // and ReportMode are mapped onto the same tuple shape.
            var properties = Entitys.SelectMany(e => e.Properties.Select(p => (Entity: e.Id, p.Id, p.TagPath, p.DispatcherConfig)))
                .Concat(PropertyUpdataModel.SelectMany(e => e["Properties"].Select(p => (Entity: (string)e["Id"], Id: (string)p["Id"], TagPath: (string)p["LinkTag"], DispatcherConfig: ReportMode(p["ReportMode"])))));
            foreach (var property in properties)
            {
                // The names P0, P1 and so on follow the item count, so each template and its item
                // share a unique name.
                var name = "P" + group.Items.Count;
                // Example: property temp of entity E1 gives the template
                // {"id":"E1","reporter":…,"temp":"$Value$"}, published on GatewaySN/E1.
                link.Templates.Add(new Template { Name = name, MessageTemplate = new JsonFormat { Format = new JObject { ["id"] = property.Entity, ["reporter"] = config.Reporter, [property.Id] = "$Value$" }.ToString() } });
                group.Items.Add(new TopicItem { Name = name, FullTagPath = property.TagPath, DispatcherConfig = property.DispatcherConfig, TemplateName = name, CustomTopic = config.GatewaySN + "/" + property.Entity });
            }
            return link;
        }

        /// <summary>
        /// "Timer" reports every Interval ms, "All" every Interval ms when changed beyond Deadband,
        /// any other type on a change beyond Deadband.
        /// </summary>
        private static DispatcherSetting ReportMode(JToken mode)
        {
            // A missing mode or Type falls to the last branch, and a missing Interval or Deadband
            // becomes 0. Timer maps to DispatcherPattern.Timer, All to OnDemandAtTimerRate, and
            // anything else to OnDemandWithConsistentOnChange.
            return (string)mode?["Type"] == "Timer"
                ? new DispatcherSetting { DispatcherPattern = DispatcherPattern.Timer, Interval = (int?)mode["Interval"] ?? 0 }
                : (string)mode?["Type"] == "All"
                ? new DispatcherSetting { DispatcherPattern = DispatcherPattern.OnDemandAtTimerRate, Interval = (int?)mode["Interval"] ?? 0, DeadZone = (double?)mode["Deadband"] ?? 0 }
                : new DispatcherSetting { DispatcherPattern = DispatcherPattern.OnDemandWithConsistentOnChange, DeadZone = (double?)mode?["Deadband"] ?? 0 };
        }
    }
}
