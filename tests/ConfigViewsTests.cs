/*
 * Each test writes a project file and module files into a temporary folder and loads them through
 * the shared server host. It then edits a loaded module through its configuration view model,
 * saves the view model into the module and the module to its file. Finally it loads the same
 * folder again and checks what the module reads back. Load rewrites the project file on every call
 * but writes a module file only when given text, so a second load with null config reads the file
 * the module saved. Dispose closes the host's project before deleting the folder, and the
 * collection attribute keeps tests that share the one host from running at once.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.EAP;
using ZALVIRIO.SCADA.EdgeConfig.ViewModel;
using ZALVIRIO.SCADA.EdgeGateway;
using ZALVIRIO.SCADA.ElectronToolKit;
using ZALVIRIO.SCADA.ElectronToolKitView.ViewModel;
using ZALVIRIO.SCADA.IOTService;
using ZALVIRIO.SCADA.IOTServiceConfig.ViewModel;
using ZALVIRIO.SCADA.RDDC;
using ZALVIRIO.SCADA.RDDCConfig.ViewModel;
using ZALVIRIO.SCADA.Reference.ReferenceModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The module configuration views' view models edit the module a project loaded, the module
    /// saves its file, and loading the project again gives the module the edited settings.
    /// </summary>
    [Collection("ServerHost")]
    public class ConfigViewsTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so module files written by one test never feed
        /// another.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("cfgviews").FullName;

        public void Dispose()
        {
            // The host is shared by every test in the collection, so its project is closed before
            // this test's files are removed.
            ServerHostManager.GetServerHost().CloseProject();
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Each tuple gives a module name, its RunType as "type,assembly" text and the module file
        /// text. A null Config leaves any file already in Modules as it is, which is how a second
        /// load in one test reads back what the module saved.
        /// </summary>
        private IProject Load(params (string Name, string RunType, string Config)[] modules)
        {
            // CreateDirectory does nothing when the folder already exists, so Load can run twice
            // in one test.
            Directory.CreateDirectory(Path.Combine(_dir, "Modules"));
            var list = new JArray();
            foreach (var m in modules)
            {
                if (m.Config != null)
                {
                    File.WriteAllText(Path.Combine(_dir, "Modules", m.Name + ".scfg"), m.Config);
                }
                // Every module's FileName is "Modules/<Name>.scfg", relative to the project file
                // rather than rooted.
                list.Add(new JObject { ["Name"] = m.Name, ["RunType"] = m.RunType, ["FileName"] = "Modules/" + m.Name + ".scfg" });
            }
            // The project file is overwritten on every call, so the module list of the latest Load
            // is the one the host reads.
            File.WriteAllText(Path.Combine(_dir, "P.sproj"), new JObject { ["Name"] = "P", ["Modules"] = list }.ToString());
            var host = ServerHostManager.GetServerHost();
            Assert.True(host.LoadProject(Path.Combine(_dir, "P.sproj")));
            // The tests read modules from project.Objects only after Init.
            host.Project.Init();
            return host.Project;
        }

        /// <summary>
        /// The EAP file starts disabled with DbName "Eap". The test later sets DBName to "ignored"
        /// in the view and still expects "Eap" after the reload, so that view field is not written
        /// back.
        /// </summary>
        private static readonly (string, string, string) Eap = ("EapServer", "ZALVIRIO.SCADA.EAP.EapServer,ZALVIRIO.SCADA.EAP.dll", "{\"Enabled\":false,\"DbName\":\"Eap\"}");
        /// <summary>
        /// Edge has no starting text, so the first load runs without an Edge file and the second
        /// load finds the file that edge.Save wrote.
        /// </summary>
        private static readonly (string, string, string) EdgeModule = ("Edge", "ZALVIRIO.SCADA.EdgeGateway.Edge,ZALVIRIO.SCADA.EdgeGateway.dll", null);

        [Fact]
        public void EapAndEdgeSettingsEditedInTheirViewsAreWhatTheModulesLoadNext()
        {
            var project = Load(Eap, EdgeModule);
            // Mesurl and Agvurl set on the view come back after the reload as SourceName and
            // AgvSourceName of the config.
            var eapView = new EapConfigViewModel(((EapServer)project.Objects["EapServer"]).Config)
            {
                Mesurl = "Resource.MESConfig.Mes1", Agvurl = "Resource.MESConfig.Agv1", Enabled = true, DBName = "ignored"
            };
            // SaveModel puts the view's values into the module's config, and Save writes the
            // module file; without Save the reload would read the original text.
            eapView.SaveModel();
            ((EapServer)project.Objects["EapServer"]).Save();
            var edge = (Edge)project.Objects["Edge"];
            var edgeView = new EdgeConfigViewModel(edge.Config) { ServerIp = "127.0.0.1", Port = 7684, UserName = "edge", Psw = "secret", Interval = 5, IsReconnect = true };
            edgeView.SaveModel();
            edge.Save();

            // Passing null for the EAP text keeps the file saved above instead of rewriting the
            // initial one.
            project = Load((Eap.Item1, Eap.Item2, null), EdgeModule);
            var eap = ((EapServer)project.Objects["EapServer"]).Config;
            Assert.Equal(("Resource.MESConfig.Mes1", "Resource.MESConfig.Agv1", true, "Eap"), (eap.SourceName, eap.AgvSourceName, eap.Enabled, eap.DbName));
            var config = ((Edge)project.Objects["Edge"]).Config;
            // The Edge view's ServerIp and Port land in the first ServerInfos entry, while
            // Interval and IsReconnect land in HealCheckConfig.
            Assert.Equal(("127.0.0.1", 7684, "edge", 5, true), (config.RegisterConfig.ServerInfos[0].Ip, config.RegisterConfig.ServerInfos[0].Port,
                config.RegisterConfig.UserName, config.HealCheckConfig.Interval, config.HealCheckConfig.IsReConnect));
            // The password is kept as its MD5 text, and an MD5 text given again is kept as it is.
            Assert.Equal("5ebe2294ecd0e0f08eab7690d2a6ee69", config.RegisterConfig.Psw);
            Assert.Equal(config.RegisterConfig.Psw, EdgeConfigViewModel.Md5Password(config.RegisterConfig.Psw));
        }

        [Fact]
        public void MesSettingsEditedInTheElectronToolKitViewAreWhatTheServerLoadsNext()
        {
            const string runType = "ZALVIRIO.SCADA.ElectronToolKit.ElectronToolKitServer,ZALVIRIO.SCADA.ElectronToolKit.dll";
            // The initial file holds an old URL, an empty ElectornDevices object and Enabled true,
            // and the old URL must survive until the view is saved.
            var project = Load(("ElectronToolKit", runType, "{\"MesServerUrl\":\"http://old/\",\"ElectornDevices\":{},\"Enabled\":true}"));
            var server = (ElectronToolKitServer)project.Objects["ElectronToolKit"];
            var view = new MesConfigViewModel(server);
            // A fresh view over the server starts unmodified, and setting the three fields below
            // turns IsModify on.
            Assert.False(view.IsModify);
            view.MesServerUrl = "http://127.0.0.1:1/";
            view.UserName = "etk";
            view.Password = "pw";
            Assert.True(view.IsModify);
            // Editing the view alone leaves server.Setting unchanged until SaveModel runs.
            Assert.Equal("http://old/", server.Setting.MesServerUrl);
            view.SaveModel();
            server.Save();

            // Reloading with null keeps the saved file, and ElectornDevices is still empty after
            // the round trip.
            server = (ElectronToolKitServer)Load(("ElectronToolKit", runType, null)).Objects["ElectronToolKit"];
            Assert.Equal(("http://127.0.0.1:1/", "etk", "pw"), (server.Setting.MesServerUrl, server.Setting.UserName, server.Setting.Password));
            Assert.Empty(server.Setting.ElectornDevices);
        }

        [Fact]
        public void RedundancySettingsEditedInTheRddcViewAreWhatTheSwitchReadsNext()
        {
            const string runType = "ZALVIRIO.SCADA.RDDC.RedundancyServer,ZALVIRIO.SCADA.RDDC.dll";
            // RDDC has no starting file, so its settings begin at the module's defaults. Edge is
            // listed so it can be named as a provided service.
            var server = (RedundancyServer)Load(("RDDC", runType, null), EdgeModule).Objects["RDDC"];
            var view = new ConfigViewModel(server.Settings);
            // LoadModel runs before any edit so that the child view models hold the stored
            // settings first.
            view.LoadModel();
            var com = view.CommunicationViewModel;
            com.ProjectRddcEnabled = true;
            com.LocalIP = "127.0.0.1";
            com.RemoteIP = "127.0.0.2";
            com.LocalPort = 7777;
            // The later 9000 does not replace 7777: the reload expects 7777, so this assignment is
            // not taken by the view.
            com.LocalPort = 9000;
            com.RemotePort = 7888;
            view.ProvidedServicesViewModel.DefaultPrimary = true;
            // The 45 set here comes back as SyncCycleTime 30, and ConnectTimeout, never set, comes
            // back as 5000.
            view.ProvidedServicesViewModel.ClockSync_Cycle = 45;
            // Marking Edge in MoudleRddcStatus makes "Edge" the single entry of
            // ProvidedServices.Services after the reload.
            view.ProvidedServicesViewModel.MoudleRddcStatus["Edge"] = true;
            view.SaveModel();
            server.Save();

            var project = Load(("RDDC", runType, null), EdgeModule);
            server = (RedundancyServer)project.Objects["RDDC"];
            // The export joins the module file name to another project folder, so it stays relative.
            Assert.False(Path.IsPathRooted(server.FileName));
            var s = server.Settings;
            Assert.Equal((true, "127.0.0.1", 7777, "127.0.0.2", 7888, 5000), (s.Enabled, s.Communication.Local.IPs.Single(), s.Communication.Local.Port,
                s.Communication.Remote.IPs.Single(), s.Communication.Remote.Port, s.Communication.ConnectTimeout));
            Assert.Equal((true, 30, "Edge"), (s.ProvidedServices.DefaultPrimary, s.ProvidedServices.ClockSync.SyncCycleTime, s.ProvidedServices.Services.Single()));
            // Before project.Start the server does not switch. After Start it is primary because
            // DefaultPrimary was saved true, and Switch then hands primary over.
            Assert.False(server.Switch());
            project.Start();
            Assert.True(server.IsPrimary);
            Assert.True(server.Switch());
            Assert.False(server.IsPrimary);
            // With project redundancy off there is no partner to hand over to.
            s.Enabled = false;
            Assert.False(server.Switch());
        }
        // The module as the development environment lists it (Modules.syscfg).
        private IOTServiceManage LoadIot() => (IOTServiceManage)Load(("IOTService", ServerHostManager.GetModuleSysInfos()["IOTService"].RunType, null)).Objects["IOTService"];

        [Fact]
        public void IotServerAndEntitiesEditedInTheIotViewAreWhatTheModuleLoadsNext()
        {
            // The project view opens the module's DevType view and hands it the module; the view
            // builds this view model over it and, on saving, saves the view model and the module.
            var info = ServerHostManager.GetModuleSysInfos()["IOTService"];
            // DevType names the view type plus the assembly that holds IOTServiceManageViewModel,
            // in the same "type,assembly.dll" form as a RunType.
            Assert.Equal("ZALVIRIO.SCADA.IOTServiceConfig.View.PropertyConfigView," + typeof(IOTServiceManageViewModel).Assembly.GetName().Name + ".dll", info.DevType);
            var manage = LoadIot();
            var view = new IOTServiceManageViewModel(manage);
            var server = view.ServiceConfigViewModel;
            (server.MqttServer, server.MqttPort, server.MqttID, server.MaxCacheDiskRate, server.CacheSize) = ("127.0.0.1", 1883, "GW1", 120, -5);
            // The entity view model wraps a new EntityEto with one property. TagPath is set
            // through the view only after AddChild, and the reload still shows it on the property.
            var entity = new EntityViewModel(new EntityEto { Id = "E1", Name = "Line", Properties = { new Property { Id = "P1", Name = "Temp", Unit = "C" } } });
            view.EntitysViewModel.AddChild(entity);
            entity.Properties.ChildViewModels[0].TagPath = "Tag.G1.T1";
            // Saving the view model only updates the module in memory; manage.Save is what writes
            // the file the reload reads.
            view.SaveModel();
            manage.Save();

            manage = LoadIot();
            var c = manage.ServerConfig;
            // The cache rate stops at 95 % and the cache size at 1 G.
            Assert.Equal(("127.0.0.1", 1883, "GW1", 95, 1L), (c.MqttServer, c.MqttPort, c.MqttID, c.MaxCacheDiskRate, c.CacheSize));
            var p = manage.Entitys.Single().Properties.Single();
            Assert.Equal(("E1", "Temp", "C", "Tag.G1.T1"), (manage.Entitys[0].Id, p.Name, p.Unit, p.TagPath));
        }

        [Fact]
        public void MovingAnMqttDataLinkWritesItsPointsAsIotEntitiesAndSwitchesTheLinkOff()
        {
            // The tag file defines group G1 with tag Entity whose InitValue is E100. The
            // template's id field refers to $Tag.G1.Entity#v, so the moved entity takes E100 as
            // its Id.
            var view = new IOTServiceManageViewModel(LoadIot());
            // The JSON is written with single quotes and Replace turns them into double quotes, so
            // the text needs no C# escaping.
            File.WriteAllText(Path.Combine(_dir, "Modules", "TagInfo.scfg"), "{'Name':'Tag','TagGroups':[{'Name':'G1','TagGroups':[],'Tags':[{'Name':'Entity','InitValue':'E100'}]}]}".Replace('\'', '"'));
            // The Timer pattern is stored as its int value, and after the move the property's
            // ReportMode reads Type "Timer" with Interval 1000.
            var item = "{'Description':'temp','FullTagPath':'IO.D1.T1','TemplateName':'T','DispatcherConfig':{'DispatcherPattern':" + (int)ZALVIRIO.SCADA.Common.Diapatcher.DispatcherPattern.Timer + ",'DeadZone':0,'Interval':1000}}";
            // Each \\' in the C# text is a backslash and a quote, which Replace turns into \"
            // inside the JSON. The template format is therefore a JSON string whose content is
            // itself quoted JSON.
            var format = "{\\'id\\': \\'$Tag.G1.Entity#v\\', \\'reporter\\': \\'$R1#v\\', \\'v\\': 1}";
            // The point sits in a group nested inside the top group. The link's BrokerCount comes
            // back as MqttAccount, and its ClientId comes back as both MqttID and GatewaySN.
            File.WriteAllText(Path.Combine(_dir, "Modules", "DataService.scfg"), ("{'DataLinks':[{'LinkConfig':{'Enable':true,'Ip':'127.0.0.1','Port':1883,'BrokerCount':'u','BrokerPassword':'p','ClientId':'GW1'},"
                + "'Groups':[{'Items':[],'Groups':[{'Items':[" + item + "],'Groups':[]}]}],'Templates':[{'Name':'T','MessageTemplate':{'Format':'" + format + "'}}]}]}").Replace('\'', '"'));
            var previous = ServerHostManager.GetCurrentProject();
            // The view takes the project folder from the current project's path up to its last '\'.
            ServerHostManager.SetCurrentProject(_dir + "\\P.sproj");
            try
            {
                // The move rewrites DataService.scfg with the link's Enable set to false and
                // writes the IOT module file that LoadIot reads afterwards.
                view.TransferDataService("127.0.0.1");
                Assert.False((bool)JObject.Parse(File.ReadAllText(Path.Combine(_dir, "Modules", "DataService.scfg")))["DataLinks"][0]["LinkConfig"]["Enable"]);
                // A link that is off has nothing more to move.
                Assert.Throws<Exception>(() => view.TransferDataService("127.0.0.1"));
            }
            finally
            {
                ServerHostManager.SetCurrentProject(previous);
            }

            // This reloads the module from the file the move wrote, not from the instance the view
            // was built over.
            var manage = LoadIot();
            var c = manage.ServerConfig;
            Assert.Equal(("127.0.0.1", 1883, "u", "GW1", "GW1"), (c.MqttServer, c.MqttPort, c.MqttAccount, c.MqttID, c.GatewaySN));
            // PropertyUpdataModel holds one entity whose Id is the tag's InitValue. Its property
            // Id is the point's Description and its LinkTag is the point's FullTagPath.
            var entity = manage.PropertyUpdataModel.Single();
            var property = entity["Properties"].Single();
            Assert.Equal(("E100", "temp", "IO.D1.T1", "Timer", 1000), ((string)entity["Id"], (string)property["Id"], (string)property["LinkTag"],
                (string)property["ReportMode"]["Type"], (int)property["ReportMode"]["Interval"]));
        }

        // Moves an enabled MQTT data link on 127.0.0.1 with one point whose template reports to
        // the given entity, as MovingAnMqttDataLink... does, and loads the IOT module written.
        private IOTServiceManage MoveLink(string account, string entity, string tagInfo)
        {
            // Unlike the earlier test, the point sits directly in the top group, and the format
            // carries only an id key.
            var view = new IOTServiceManageViewModel(LoadIot());
            File.WriteAllText(Path.Combine(_dir, "Modules", "TagInfo.scfg"), tagInfo.Replace('\'', '"'));
            var item = "{'Description':'temp','FullTagPath':'IO.D1.T1','TemplateName':'T','DispatcherConfig':{'DispatcherPattern':1,'DeadZone':0,'Interval':1000}}";
            var format = "{\\'id\\': \\'$" + entity + "#v\\', \\'v\\': 1}";
            // account is spliced into the JSON unescaped, so callers pass JSON escapes. The C#
            // text "plant\\\\gw" is the JSON text plant\\gw, which reads as plant\gw.
            File.WriteAllText(Path.Combine(_dir, "Modules", "DataService.scfg"), ("{'DataLinks':[{'LinkConfig':{'Enable':true,'Ip':'127.0.0.1','Port':1883,'BrokerCount':'" + account + "','BrokerPassword':'p','ClientId':'GW1'},"
                + "'Groups':[{'Items':[" + item + "],'Groups':[]}],'Templates':[{'Name':'T','MessageTemplate':{'Format':'" + format + "'}}]}]}").Replace('\'', '"'));
            var previous = ServerHostManager.GetCurrentProject();
            ServerHostManager.SetCurrentProject(_dir + "\\P.sproj");
            try
            {
                view.TransferDataService("127.0.0.1");
            }
            finally
            {
                ServerHostManager.SetCurrentProject(previous);
            }
            // The returned module is loaded fresh from the IOT file the move wrote.
            return LoadIot();
        }

        [Fact]
        public void AnMqttAccountWithABackslashIsMovedIntoAnIotFileThatLoads()
        {
            // The data link's account holds a backslash, and the IOT file written from it must
            // still load with that one backslash.
            var manage = MoveLink("plant\\\\gw", "Tag.G1.Entity", "{'Name':'Tag','TagGroups':[{'Name':'G1','TagGroups':[],'Tags':[{'Name':'Entity','InitValue':'E100'}]}]}");
            Assert.Equal("plant\\gw", manage.ServerConfig.MqttAccount);
        }

        [Fact]
        public void AnEntityNamedByATagOfTheRootGroupGetsThatTagsValue()
        {
            // The entity path has no group between the root name and the tag, and the root group's
            // own Tags list supplies the value.
            var manage = MoveLink("u", "Tag.Entity", "{'Name':'Tag','TagGroups':[],'Tags':[{'Name':'Entity','InitValue':'E100'}]}");
            Assert.Equal("E100", (string)manage.PropertyUpdataModel.Single()["Id"]);
        }

        [Fact]
        public void AStoredRedundancyPortTheViewDoesNotOfferIsKeptWhenTheViewSaves()
        {
            var server = (RedundancyServer)Load(("RDDC", "ZALVIRIO.SCADA.RDDC.RedundancyServer,ZALVIRIO.SCADA.RDDC.dll", null), EdgeModule).Objects["RDDC"];
            // Both ports are written straight into the settings, bypassing the view, as values the
            // view does not offer.
            server.Settings.Communication.Local.Port = 9000;
            server.Settings.Communication.Remote.Port = 9001;
            var view = new ConfigViewModel(server.Settings);
            view.LoadModel();
            // LoadModel followed by SaveModel with no edit must leave both stored ports as they
            // were.
            view.SaveModel();
            Assert.Equal((9000, 9001), (server.Settings.Communication.Local.Port, server.Settings.Communication.Remote.Port));
        }

        [Fact]
        public void TheReferencePickerListsTheProjectsReferencesAndRenamesThem()
        {
            var project = Load(("NetService", "ZALVIRIO.SCADA.NetService.NetServer,ZALVIRIO.SCADA.NetService.dll",
                "{\"Name\":\"Net\",\"NetServices\":[{\"Name\":\"S1\",\"ConnectionPath\":\"Tag.Link\"}]}"));
            // The service is found by its type among the project's objects rather than by a key.
            var service = project.Objects.Values.OfType<ZALVIRIO.SCADA.NetService.NetService>().Single();
            var access = new ReferenceAccess();
            // ResetManagerInstance comes before any query, and the finally calls
            // ClearManagerInstance whether or not an assertion fails.
            access.ResetManagerInstance();
            try
            {
                Assert.Contains(service.FullName, access.GetAllRefObjects().Keys);
                // GetObjectUse maps each property of the object to the references it holds. The
                // single entry here is ConnectionPath holding Tag.Link.
                var use = access.GetObjectUse(service.FullName).Single();
                Assert.Equal(("ConnectionPath", "Tag.Link"), (use.Key.PropertyName, use.Value.Single().Value));
                // GetRefObjects goes the other way, from a referenced name to the properties that
                // use it; the Parent of that property is the service itself.
                Assert.Same(service, access.GetRefObjects("Tag.Link").Single().RefProperty.Parent);
                // Nothing named Tag.Link exists in the project, so the reference shows as an error.
                Assert.Equal("Tag.Link", access.SearchError().Single().Value);

                var saved = new System.Collections.Generic.List<string>();
                // NeedSave reports the modules a rename touched, and the handler gathers their
                // names.
                access.NeedSave += (s, e) => saved.AddRange(e.ModuleNames);
                // Replace changes the property on the live service and raises NeedSave naming
                // NetService once. It also drops the old name, so GetRefObjects returns null for
                // it rather than an empty list.
                access.Replace("Tag.Link", "Tag.Other");
                Assert.Equal("Tag.Other", service.ConnectionPath);
                Assert.Equal("NetService", saved.Single());
                Assert.Null(access.GetRefObjects("Tag.Link"));
            }
            finally
            {
                access.ClearManagerInstance();
            }
        }
    }
}
