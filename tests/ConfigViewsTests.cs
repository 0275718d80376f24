using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.EAP;
using ZALVIRIO.SCADA.EdgeConfig.ViewModel;
using ZALVIRIO.SCADA.EdgeGateway;
using ZALVIRIO.SCADA.ElectronToolKit;
using ZALVIRIO.SCADA.ElectronToolKitView.ViewModel;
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
        private readonly string _dir = Directory.CreateTempSubdirectory("cfgviews").FullName;

        public void Dispose()
        {
            ServerHostManager.GetServerHost().CloseProject();
            Directory.Delete(_dir, true);
        }

        private IProject Load(params (string Name, string RunType, string Config)[] modules)
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Modules"));
            var list = new JArray();
            foreach (var m in modules)
            {
                if (m.Config != null)
                {
                    File.WriteAllText(Path.Combine(_dir, "Modules", m.Name + ".scfg"), m.Config);
                }
                list.Add(new JObject { ["Name"] = m.Name, ["RunType"] = m.RunType, ["FileName"] = "Modules/" + m.Name + ".scfg" });
            }
            File.WriteAllText(Path.Combine(_dir, "P.sproj"), new JObject { ["Name"] = "P", ["Modules"] = list }.ToString());
            var host = ServerHostManager.GetServerHost();
            Assert.True(host.LoadProject(Path.Combine(_dir, "P.sproj")));
            ((IController)host.Project).Init();
            return host.Project;
        }

        private static readonly (string, string, string) Eap = ("EapServer", "ZALVIRIO.SCADA.EAP.EapServer,ZALVIRIO.SCADA.EAP.dll", "{\"Enabled\":false,\"DbName\":\"Eap\"}");
        private static readonly (string, string, string) EdgeModule = ("Edge", "ZALVIRIO.SCADA.EdgeGateway.Edge,ZALVIRIO.SCADA.EdgeGateway.dll", null);

        [Fact]
        public void EapAndEdgeSettingsEditedInTheirViewsAreWhatTheModulesLoadNext()
        {
            var project = Load(Eap, EdgeModule);
            var eapView = new EapConfigViewModel(((EapServer)project.Objects["EapServer"]).Config)
            {
                Mesurl = "Resource.MESConfig.Mes1", Agvurl = "Resource.MESConfig.Agv1", Enabled = true, DBName = "ignored"
            };
            eapView.SaveModel();
            ((EapServer)project.Objects["EapServer"]).Save();
            var edge = (Edge)project.Objects["Edge"];
            var edgeView = new EdgeConfigViewModel(edge.Config) { ServerIp = "127.0.0.1", Port = 7684, UserName = "edge", Psw = "secret", Interval = 5, IsReconnect = true };
            edgeView.SaveModel();
            edge.Save();

            project = Load((Eap.Item1, Eap.Item2, null), EdgeModule);
            var eap = ((EapServer)project.Objects["EapServer"]).Config;
            Assert.Equal(("Resource.MESConfig.Mes1", "Resource.MESConfig.Agv1", true, "Eap"), (eap.SourceName, eap.AgvSourceName, eap.Enabled, eap.DbName));
            var config = ((Edge)project.Objects["Edge"]).Config;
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
            var project = Load(("ElectronToolKit", runType, "{\"MesServerUrl\":\"http://old/\",\"ElectornDevices\":{},\"Enabled\":true}"));
            var server = (ElectronToolKitServer)project.Objects["ElectronToolKit"];
            var view = new MesConfigViewModel(server);
            Assert.False(view.IsModify);
            view.MesServerUrl = "http://127.0.0.1:1/";
            view.UserName = "etk";
            view.Password = "pw";
            Assert.True(view.IsModify);
            Assert.Equal("http://old/", server.Setting.MesServerUrl);
            view.SaveModel();
            server.Save();

            server = (ElectronToolKitServer)Load(("ElectronToolKit", runType, null)).Objects["ElectronToolKit"];
            Assert.Equal(("http://127.0.0.1:1/", "etk", "pw"), (server.Setting.MesServerUrl, server.Setting.UserName, server.Setting.Password));
            Assert.Empty(server.Setting.ElectornDevices);
        }
    }
}
