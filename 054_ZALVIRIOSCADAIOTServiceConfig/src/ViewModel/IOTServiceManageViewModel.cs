/*
 * Edits an IoT service configuration and migrates an enabled link from the project's
 * DataService.scfg into a new IOTService.scfg. Editing goes through two child view models built in
 * LoadModel, and SaveModel copies them back into the IOTServiceManage object. Migration runs
 * through TransferDataService. GetDataServiceInfo finds the link by Ip, GetItems flattens its
 * nested groups into IOTPointModel items, each item takes its entity id from its message template,
 * and GetEntityTagInfo swaps tag-path ids for tag initial values. CreateIOTServiceFile then writes
 * the new file, and DisableDataService switches the old link off; every file lives under Modules
 * beside the current project.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.IOTService;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Command;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.VariableBrowser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZALVIRIO.SCADA.IOTServiceConfig.ViewModel
{
    public class IOTServiceManageViewModel : BaseViewModel
    {
        private IOTServiceManage _iotServiceManage;
        /// <summary>
        /// Folder of the current project file, computed once and cached in _ProjectBasePath; a
        /// project at D:\P\a.proj gives D:\P. The path must contain a backslash, otherwise
        /// Substring receives -1 and throws.
        /// </summary>
        public string ProjectBasePath
        {
            get
            {
                if (string.IsNullOrEmpty(_ProjectBasePath))
                {

                    string projectPath = ServerHostManager.GetCurrentProject();
                    _ProjectBasePath = projectPath.Substring(0, projectPath.LastIndexOf("\\"));
                }
                return _ProjectBasePath;
            }
        }
        public Dictionary<string, string> ModelsOnServer = new Dictionary<string, string>();

        string _ProjectBasePath = string.Empty;

        private string token;
        private UICommand SelectedModelsCommand;



        private IOTServiceConfigViewModel _ServerConfigViewModel;
        private EntitysViewModel _EntitysViewModel;

        public IOTServiceManageViewModel(IOTServiceManage iotServiceManage)
        {
            _iotServiceManage = iotServiceManage;
            SelectedModelsCommand = new UICommand(SelectedModels, null, null, null);
            LoadModel();
        }
        private object SelectedModels(object[] paras)
        {
            return null;
        }

        public IOTServiceConfigViewModel ServiceConfigViewModel
        {
            get
            {
                return _ServerConfigViewModel;
            }
            set
            {
                if (value != _ServerConfigViewModel)
                {
                    _ServerConfigViewModel = value;
                    OnPropertyChanged("ServiceConfigViewModel");
                }
            }
        }
        public EntitysViewModel EntitysViewModel
        {
            get
            {
                return _EntitysViewModel;
            }
            set
            {
                if (value != _EntitysViewModel)
                {
                    _EntitysViewModel = value;
                    OnPropertyChanged("EntitysViewModel");
                }
            }
        }

        /// <summary>
        /// Wraps ServerConfig and Entitys in child view models parented to this one, then clears
        /// IsModify so the freshly loaded state counts as unchanged.
        /// </summary>
        public override void LoadModel()
        {
            ServiceConfigViewModel = new IOTServiceConfigViewModel(_iotServiceManage.ServerConfig) { Parent = this };


            EntitysViewModel = new EntitysViewModel(_iotServiceManage.Entitys) { Parent = this };


            IsModify = false;
        }

        /// <summary>
        /// The server config saves itself, but Entitys is rebuilt from the entity child view
        /// models. Each entity's Setting becomes DispatcherConfig, and each property's
        /// PropertyName, Setting and TagPath become Name, DispatcherConfig and TagPath. The old
        /// list is replaced, not merged.
        /// </summary>
        public override void SaveModel()
        {
            ServiceConfigViewModel.SaveModel();
            _iotServiceManage.Entitys = EntitysViewModel.ChildViewModels.Select(t=> new EntityEto {DispatcherConfig = t.Setting, Id = t.Id, Desc = t.Desc, FriendlyName = t.FriendlyName, Name = t.Name, Properties = t.Properties.ChildViewModels.Select(p => new Property { Id = p.Id,Desc =p.Desc, Type = p.Type, Name = p.PropertyName, Unit = p.Unit, FriendlyName = p.FriendlyName, DispatcherConfig = p.Setting,TagPath = p.TagPath }).ToList() }).ToList();

            IsModify = false;

        }

        /// <summary>
        /// 转换到IOtService下面
        /// </summary>
        /// <exception cref="Exception"></exception>
        public void TransferDataService(string Ip)
        {
            Model.IOTConfig model = new Model.IOTConfig();

            string IOTservice = Path.Combine(this.ProjectBasePath, "Modules", "DataService.scfg");

            List<Model.IOTPointModel> listItems = GetDataServiceInfo(IOTservice, Ip, out model);
            // A null result (missing file, disabled or unmatched link, any parse error) and an
            // empty list both end in the exception below.
            if (listItems?.Count > 0)
            {
                // The new file is written before the old link is disabled, so if writing throws,
                // the DataService link stays enabled.
                CreateIOTServiceFile(listItems, model);
                DisableDataService(Ip);
            }
            else
            {
                throw new Exception("互联互通未启用或者未配置，请检测互联互通配置信息");
            }
        }

        /// <summary>
        /// Reparses DataService.scfg and sets LinkConfig.Enable to false on the first link whose Ip
        /// equals the argument. It then rewrites the whole file from the parsed JSON, in
        /// Newtonsoft's indented layout.
        /// </summary>
        private void DisableDataService(string Ip)
        {
            string IOTservice = Path.Combine(this.ProjectBasePath, "Modules", "DataService.scfg");
            var dataService = JObject.Parse(File.ReadAllText(IOTservice));
            dataService["DataLinks"].Children().FirstOrDefault(t => t["LinkConfig"]["Ip"].ToString() == Ip)["LinkConfig"]["Enable"] = false;
            File.WriteAllText(IOTservice,dataService.ToString());
        }


        /// <summary>
        /// Returns the flattened points of the link whose LinkConfig.Ip matches. It returns null
        /// when the file is missing, when the link is disabled, or when anything in the parsing
        /// throws; errors only reach the console. config is always assigned but is filled only on
        /// success.
        /// </summary>
        private List<Model.IOTPointModel> GetDataServiceInfo(string filePath, string Ip,out Model.IOTConfig config)
        {
            string fileContent = string.Empty;
            string Id = string.Empty;
            config = new Model.IOTConfig();
            if (File.Exists(filePath))
            {
                try
                {
                    string content = File.ReadAllText(filePath);
                    JObject json = JObject.Parse(content);


                    string dataLinks = json["DataLinks"].ToString();

                    JArray ja = JArray.Parse(dataLinks);

                    // With no matching link, dataLink is null, the next line throws, and the catch
                    // returns null.
                    var dataLink = ja.Children().FirstOrDefault(t => t["LinkConfig"]["Ip"].ToString() == Ip);

                    if (Convert.ToBoolean(dataLink["LinkConfig"]["Enable"]))
                    {
                        // The link's Ip doubles as the MQTT server address, and BrokerCount holds
                        // the account name.
                        string MqttAccount = dataLink["LinkConfig"]["BrokerCount"]?.ToString(); ;
                        string MqttPassword = dataLink["LinkConfig"]["BrokerPassword"]?.ToString(); ;
                        string MqttServer = dataLink["LinkConfig"]["Ip"]?.ToString(); ;
                        string MqttPort = dataLink["LinkConfig"]["Port"]?.ToString(); ;
                        string MqttId = dataLink["LinkConfig"]["ClientId"]?.ToString(); ;

                        JToken[] groups = dataLink["Groups"].ToArray();

                        var items = GetItems(groups);
                        JToken[] Temps = dataLink["Templates"].ToArray();

                        // Neither pattern allows whitespace, which is why each template format has
                        // its spaces stripped first. Because \S+ is greedy, a match runs to the
                        // last quote-comma pair, and only the text before the first '#' is kept.
                        var reportRegex = new System.Text.RegularExpressions.Regex("\"reporter\":\"\\$[\\S]+\",");
                        var entityRegex = new System.Text.RegularExpressions.Regex("\"id\":\"\\$[\\S]+\",");

                        foreach (var item in items)
                        {
                            // Finds the item's template by Name; a missing template dereferences
                            // null, and the whole call returns null through the catch.
                            string format = Temps.FirstOrDefault(t => t["Name"].ToString() == item.TemplateId)["MessageTemplate"]["Format"].ToString().Replace(" ", "");
                            // Example: in the format {"id":"$Tag.L1.Meter#v",...}, Substring(7)
                            // drops the seven-character prefix "id":"$, and cutting at '#' leaves
                            // Tag.L1.Meter. No match keeps entityId empty, and a match without '#'
                            // throws into the catch.
                            string entityId = entityRegex.Match(format).Value;
                            if (!string.IsNullOrEmpty(entityId))
                            {
                                entityId = entityId.Substring(7);
                                entityId = entityId.Substring(0, entityId.IndexOf("#"));
                            }

                            item.EntityId = entityId;

                            if (string.IsNullOrEmpty(fileContent))
                            {
                                fileContent = reportRegex.Match(format).Value;
                                if (!string.IsNullOrEmpty(fileContent))
                                {
                                    fileContent = fileContent.Substring(13);
                                    fileContent = fileContent.Substring(0, fileContent.IndexOf("#"));
                                }
                            }
                        }




                        config.MqttServerPort = MqttPort;
                        config.MqttServerIp = MqttServer;
                        config.MqttAccount = MqttAccount;
                        config.MqttPassword = MqttPassword;
                        config.MqttId = MqttId;
                        config.GatewaySn = ZALVIRIO.SCADA.IOTService.Helper.IIOTHelper.GetIotEntityMark(config.MqttId); ;


                        // Entity ids that are tag paths are replaced in place by the tag's initial
                        // value before the list is returned.
                        GetEntityTagInfo(ref items);
                        return items;
                    }
                    else
                    {
                        Console.WriteLine("互联互通未启用");
                        return null;
                    }
                }
                catch (Exception ex)
                {

                    Console.WriteLine(ex.Message);
                    return null;
                }

            }
            else
            {
                Console.WriteLine("文件不存在");
                return null;
            }
        }

        /// <summary>
        /// Depth-first flattening: a group's own Items come first, followed by the items of its
        /// child Groups, recursively.
        /// </summary>
        private List<Model.IOTPointModel> GetItems(JToken[] groups)
        {
            List<Model.IOTPointModel> list = new List<Model.IOTPointModel>();
            foreach (var group in groups)
            {
                JToken[] items = group["Items"].ToArray();
                if (items.Length > 0)
                {

                    foreach (var item in items)
                    {
                        // DispatcherPattern 1 maps to Timer and any other value to ValueChanged; a
                        // missing DeadZone or Interval key falls back to 0.
                        Model.IOTPointModel model = new Model.IOTPointModel
                        {
                            IotPropertyId = item["Description"].ToString(),
                            LinkTag = item["FullTagPath"].ToString(),
                            TemplateId = item["TemplateName"].ToString(),
                            UpLoadType = Convert.ToInt64(item["DispatcherConfig"]["DispatcherPattern"]) == 1 ? "Timer" : "ValueChanged",
                            DeadZone = Convert.ToDouble(item["DispatcherConfig"]["DeadZone"] ?? 0),
                            Interval = Convert.ToInt64(item["DispatcherConfig"]["Interval"] ?? 0)
                        };
                        list.Add(model);
                    }
                }
                // Every group must carry a Groups array, even an empty one, since it is read
                // without a null check.
                var groups2 = group["Groups"].ToArray();

                list.AddRange(GetItems(groups2));

            }

            return list;
        }

        /// <summary>
        /// For items whose EntityId starts with Tag., walks TagInfo.scfg. The first segment is
        /// skipped, the middle segments name nested TagGroups, and the last segment names a tag
        /// whose InitValue replaces EntityId. For example, Tag.G1.G2.T descends into G1, then G2,
        /// and reads T from G2's Tags, while Tag.T skips the loop and searches the root Tags.
        /// Unmatched items keep their path.
        /// </summary>
        private void GetEntityTagInfo(ref List<Model.IOTPointModel> items)
        {
            string filePath = Path.Combine(this.ProjectBasePath, "Modules", "TagInfo.scfg");
            if (File.Exists(filePath))
            {
                try
                {
                    string content = File.ReadAllText(filePath);
                    JObject taginfo = JObject.Parse(content);

                    foreach (var item in items)
                    {
                        if (item.EntityId.StartsWith("Tag."))
                        {
                            string[] pathArray = item.EntityId.Split('.');
                            JToken[] gs = null;
                            JToken[] ts = taginfo["Tags"]?.ToArray();
                            string name = taginfo["Name"].ToString();
                            gs = taginfo["TagGroups"].ToArray();
                            for (int i = 1; i < pathArray.Length - 1; i++)
                            {
                                // An unknown group name leaves g null and throws into the catch.
                                var g = gs.FirstOrDefault(t => t["Name"].ToString() == pathArray[i]);
                                gs = g["TagGroups"].ToArray();
                                ts = g["Tags"].ToArray();
                            }

                            var tag = ts?.FirstOrDefault(t => t["Name"].ToString() == pathArray.Last());
                            if (tag != null)
                            {
                                item.EntityId = tag["InitValue"].ToString();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception stops the remaining items, but items already resolved keep
                    // their new values.
                    Console.WriteLine("解析TagInfo出错，原因：" + ex.Message);
                }
            }

        }

        /// <summary>
        /// Resolves one Tag. path to its tag's InitValue the way GetEntityTagInfo does, returning
        /// an empty string otherwise. Here ts starts null, so a path with no group segment, such as
        /// Tag.T, ends in the catch and also returns empty.
        /// </summary>
        private string GetMELLARIATagInfo(string mellariaEntityId)
        {
            string filePath = Path.Combine(this.ProjectBasePath, "Modules", "TagInfo.scfg");
            string value = string.Empty;
            if (File.Exists(filePath))
            {
                try
                {
                    string content = File.ReadAllText(filePath);
                    JObject taginfo = JObject.Parse(content);

                    if (mellariaEntityId.StartsWith("Tag."))
                    {
                        string[] pathArray = mellariaEntityId.Split('.');
                        JToken[] gs = null;
                        JToken[] ts = null;
                        string name = taginfo["Name"].ToString();
                        gs = taginfo["TagGroups"].ToArray();
                        for (int i = 1; i < pathArray.Length - 1; i++)
                        {
                            var g = gs.FirstOrDefault(t => t["Name"].ToString() == pathArray[i]);
                            gs = g["TagGroups"].ToArray();
                            ts = g["Tags"].ToArray();
                        }

                        var tag = ts.FirstOrDefault(t => t["Name"].ToString() == pathArray.Last());
                        if (tag != null)
                        {
                            value = tag["InitValue"].ToString();
                        }
                    }
                }
                catch (Exception ex)
                {

                    Console.WriteLine("解析TagInfo出错，原因：" + ex.Message);
                }
            }
            return value;
        }

        /// <summary>
        /// JsonConvert.ToString yields a quoted JSON literal; dropping its first and last
        /// characters leaves the escaped body to sit between the template's own quotes. For
        /// example, a"b becomes "a\"b", which is returned as a\"b, and null becomes empty.
        /// </summary>
        private static string EscapeJsonText(string text)
        {
            if (text == null)
            {
                return string.Empty;
            }
            string quoted = JsonConvert.ToString(text);
            return quoted.Substring(1, quoted.Length - 2);
        }

        /// <summary>
        /// Builds IOTService.scfg by string formatting rather than serialization, with doubled
        /// braces standing for literal braces. Points are grouped by EntityId into entities whose
        /// Properties list the points. The entities fill PropertyUpdataModel while Entitys stays
        /// empty, and any existing file is overwritten.
        /// </summary>
        private void CreateIOTServiceFile(List<Model.IOTPointModel> items, Model.IOTConfig config)
        {

            string modelContent = @"{{
                    ""FriendlyName"": null,
                    ""Id"": ""{0}"",
                    ""LinkTag"": ""{1}"",
                    ""Name"": ""{2}"",
                    ""ReportMode"": {{
                        ""Deadband"": {3},
                        ""Interval"": {4},
                        ""Type"": ""{5}""
                    }}
                }}";
            string entityStr = @"{{
            ""FriendlyName"": null,
            ""Id"": ""{0}"",
            ""Name"": ""{1}"",
            ""Properties"": [
			  {2}
            ]
        }}";

            string configContent = @"{{
    ""ClassType"": ""ZALVIRIO.SCADA.IOTService.IOTServiceManage,ZALVIRIO.SCADA.IOTService.dll"",
    ""Description"": """",
    ""Entitys"": [
    ],
    ""Name"": null,
    ""PropertyUpdataModel"": [{0}],
 ""ServerConfig"": {{
        ""ClassType"": ""ZALVIRIO.SCADA.IOTService.TargetServerConfig,ZALVIRIO.SCADA.IOTService.dll"",
        ""CycleTime"": 1000,
        ""Description"": """",
        ""Enable"": true,
        ""GatewaySN"": ""{6}"",
        ""IOTServerAddress"": null,
        ""MqttAccount"": ""{1}"",
        ""MqttID"": ""{2}"",
        ""MqttPassword"": ""{3}"",
        ""MqttPort"": {4},
        ""MqttServer"": ""{5}"",
        ""Name"": null,
        ""Reporter"": ""MELLARIA""
    }}
}}
";


            var entityGroups = items.GroupBy(t => t.EntityId);
            string entities = string.Empty;
            foreach (var entity in entityGroups)
            {
                string entityModels = string.Empty;
                var entityItems = entity.ToList();
                foreach (var item in entityItems)
                {

                    // Text fields are escaped and Name is left blank, while DeadZone and Interval
                    // go in as unquoted numbers.
                    string temp = string.Format(modelContent, EscapeJsonText(item.IotPropertyId), EscapeJsonText(item.LinkTag), "", item.DeadZone, item.Interval, item.UpLoadType);
                    entityModels += temp + ",";
                }
                // Every group has at least one item, so there is always a trailing comma to trim.
                entityModels = entityModels.Substring(0, entityModels.Length - 1);


                entities += string.Format(entityStr, EscapeJsonText(entity.Key), "", entityModels) + ",";
            }
            // TransferDataService only passes a non-empty list, so entities is never empty at this
            // trim.
            entities = entities.Substring(0, entities.Length - 1);


            // Argument order must match the placeholders: {0} entities, {1} account, {2} client
            // id, {3} password, {4} port (unquoted), {5} server, and {6} gateway serial.
            string value = string.Format(configContent, entities, EscapeJsonText(config.MqttAccount), EscapeJsonText(config.MqttId), EscapeJsonText(config.MqttPassword), config.MqttServerPort, EscapeJsonText(config.MqttServerIp), EscapeJsonText(config.GatewaySn));
            File.WriteAllText(Path.Combine(ProjectBasePath, "Modules", "IOTService.scfg"), value);
        }
    }
}
