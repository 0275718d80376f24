/*
 * Drives the EAP and ElectronToolKit modules through the shared server host against an HTTP MES
 * server whose recorded Requests the tests read. This lets a test assert both on command results
 * and on what was sent. Each test instance gets its own folder and port: the constructor starts
 * the MES server, and Dispose closes whatever project the host holds before disposing it. Load
 * writes one module's file plus a project listing it and any extra module entries, and StartEap
 * and both LoadElectronToolKit overloads first write resource and IO module files. Tests that
 * depend on background threads poll the recorded requests with bounded sleeps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MesServer;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.EAP;
using ZALVIRIO.SCADA.ElectronToolKit;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.Recipe.CacheManager;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Resource.MesResource;
using ZALVIRIO.SCADA.TaskScheduler;
using Xunit;

namespace Tests
{
    /// <summary>
    /// EAP and ElectronToolKit run through ServerHost on a project folder the test writes, against the MES
    /// stand-in on a free loopback port whose address goes into the project's settings.
    /// </summary>
    [Collection("ServerHost")]
    public class EapTests : IDisposable
    {
        /// <summary>
        /// Path of group MESConfig and resource MesResource1. StartEap adds exactly this resource,
        /// so the default source resolves, while a path naming no resource makes TrackOut fail.
        /// </summary>
        private const string MesSource = "Resource.MESConfig.MesResource1";
        /// <summary>
        /// xUnit creates a new instance for each test, so every test writes its project into its
        /// own temporary folder.
        /// </summary>
        private readonly string _dir = Directory.CreateTempSubdirectory("eap").FullName;
        private readonly MesHttpServer _mes;

        public EapTests()
        {
            // A free port from DataServiceTests avoids a fixed port; the MES URL is derived from
            // it and written into the module settings.
            int port = DataServiceTests.FreePort();
            _mes = new MesHttpServer("http://127.0.0.1:" + port + "/");
            _mes.Start();
        }

        public void Dispose()
        {
            // Dispose closes the project even for tests that never stop or close it themselves, so
            // the next test finds the shared host empty.
            ServerHostManager.GetServerHost().CloseProject();
            _mes.Dispose();
        }

        /// <summary>Writes the module's file and a project of it and the other modules (their module entries) and loads it.</summary>
        private IProject Load(string module, string runType, string config, params string[] others)
        {
            // CreateDirectory does nothing when the folder already exists, so Load can run after
            // helpers have written into it.
            Directory.CreateDirectory(Path.Combine(_dir, "Modules"));
            File.WriteAllText(Path.Combine(_dir, "Modules", module + ".scfg"), config);
            // Builds the project JSON by concatenation: the module's own entry, then each extra
            // entry preceded by a comma, so two extras give [entry,extra1,extra2]. Arguments are
            // inserted unescaped.
            File.WriteAllText(Path.Combine(_dir, "P.sproj"), "{\"Name\":\"P\",\"Modules\":[{\"Name\":\"" + module + "\",\"RunType\":\"" + runType
                + "\",\"FileName\":\"Modules/" + module + ".scfg\"}" + string.Concat(others.Select(o => "," + o)) + "]}");
            var host = ServerHostManager.GetServerHost();
            Assert.True(host.LoadProject(Path.Combine(_dir, "P.sproj")));
            return host.Project;
        }

        /// <summary>
        /// The MES resource and the IO device come from the project's resource and IO modules, whose
        /// files are written as their configuration saves them.
        /// </summary>
        private EapCommand StartEap(bool enabled = true, string source = MesSource)
        {
            var resource = new ResourceServer();
            // The resource server reads the path the project will use, and SaveAs with its
            // FileName writes the added resource back there.
            resource.Load(Path.Combine(_dir, "Modules", "Resource.scfg"));
            ((MesConfigGroup)resource.RootGroup.ResourceGroups["MESConfig"]).MesConfigs.Add(new MesUrlResource { Name = "MesResource1", MesServerUrl = _mes.Url, UserName = "eap", Password = "pw" });
            resource.SaveAs(resource.FileName);
            var io = new IOLinkServer();
            // The asset code E1 is the equipment code the EAP commands use, so E1 is known to the
            // project and E7 is not.
            io.DAQManager.Devices.Add(new VirtualDevice { Name = "Dev1", AssetsCode = "E1" });
            io.SaveAs(Path.Combine(_dir, "Modules", "IOLink.scfg"));
            // EAP settings: Enabled decides whether the module runs, SourceName names the MES
            // resource, and the resource and IO modules follow as extra entries.
            var project = Load("EapServer", "ZALVIRIO.SCADA.EAP.EapServer,ZALVIRIO.SCADA.EAP.dll",
                "{\"Enabled\":" + (enabled ? "true" : "false") + ",\"SourceName\":\"" + source + "\",\"DbName\":\"Eap\"}",
                "{\"Name\":\"ResourceServer\",\"RunType\":\"ZALVIRIO.SCADA.Resource.ResourceServer,ZALVIRIO.SCADA.Resource.dll\",\"FileName\":\"Modules/Resource.scfg\"}",
                "{\"Name\":\"IOLink\",\"RunType\":\"ZALVIRIO.SCADA.IOCore.IOLinkServer,ZALVIRIO.SCADA.IOCore.dll\",\"FileName\":\"Modules/IOLink.scfg\"}");
            project.Init();
            project.Start();
            return (EapCommand)project.Commands["EapCommand"];
        }

        [Fact]
        public void EapTakesTasksFromTheMesKeepsThemWithItsRecipesAndMovesLotsInAndOut()
        {
            var eap = StartEap();
            // The task scheduler of the single EAP plug-in exposes the cache the commands fill.
            var tasks = ServerHostManager.GetServerHost().Project.PlugIns.OfType<EapServer>().Single().TaskScheduler;

            // The task for E1 comes from the MES server: lot E1-LOT1 in production, recipe RCP-E1
            // and one panel.
            var task = eap.CallTask("E1");
            Assert.Equal("E1-LOT1", task.LotCode);
            Assert.Equal((int)TaskStatus.InProduction, task.DispatchStatus);
            Assert.Equal("RCP-E1", task.EquipRecipeInfo.RecipeName);
            Assert.Equal(new[] { "E1-LOT1-P1" }, task.PnlList);

            // Asking by lot code gives a task for lot L2 on the same equipment.
            var lot = eap.LotCodeCallTask("E1", "L2");
            Assert.True(lot.IsSuccess);
            Assert.Equal("L2", lot.Data.LotCode);
            Assert.True(eap.UpdateTaskStatus("E1", "L2", (int)TaskStatus.ProductionCompleted).Data);
            // The cache for E1 now holds two lots. Ordinal order puts E1-LOT1 before L2, so the
            // list reads the first lot's status and then L2's status after its update.
            Assert.Equal(new int?[] { 30, 40 }, tasks.GetEquipCacheList("E1").OrderBy(t => t.LotCode).Select(t => t.DispatchStatus));

            // A downloaded lot with two recipes becomes one task for each recipe's equipment.
            var download = new TaskItem
            {
                EquipmentCode = "E9", LotCode = "L9", DispatchStatus = (int)TaskStatus.WorkAssigned,
                RecipeInfo = new List<RecipeInfo> { new RecipeInfo { EquipmentCode = "E2", RecipeName = "R2" }, new RecipeInfo { EquipmentCode = "E3", RecipeName = "R3" } }
            };
            // One downloaded lot with recipes for E2 and E3 is split by recipe equipment, and each
            // part is cached under its equipment and lot with its own recipe name.
            Assert.True(eap.DownloadTask(new List<TaskItem> { download }).Data);
            Assert.Equal("R2", tasks.GetCacheItem("E2", "L9").RecipeName);
            Assert.Equal("R3", tasks.GetCacheItem("E3", "L9").RecipeName);

            // A recipe's parameter text is stored as given and returned unchanged by CallRecipe.
            Assert.True(eap.DownloadRecipe(new List<RecipeItem> { new RecipeItem { EquipmentCode = "E1", RecipeNo = "R1", Paras = "{\"Speed\":10}" } }).Data);
            Assert.Equal("{\"Speed\":10}", eap.CallRecipe("E1", "R1").Data.Paras);

            // L2 is known for E1, so both moves succeed.
            Assert.True(eap.MoveIn("E1", "L2"));
            Assert.True(eap.MoveOut("E1", "L2"));
            // The last recorded request is the move-out, carrying its method name, the login
            // ticket in Context and the equipment code in the first parameter.
            var moveOut = _mes.Requests.Last();
            Assert.Equal("EapMoveOut", (string)moveOut["Method"]);
            Assert.Equal("T-eap", (string)moveOut["Context"]["Ticket"]);
            Assert.Equal("E1", (string)moveOut["Parameters"][0]["equipmentCode"]);
        }

        [Fact]
        public void MoveInNeedsTheEquipmentInTheProjectAndALotTheMesAccepts()
        {
            var eap = StartEap();
            // E7 is the asset code of no device in the project, so MoveIn fails without any
            // EapMoveIn request.
            Assert.False(eap.MoveIn("E7", "L1"));
            Assert.DoesNotContain(_mes.Requests, r => (string)r["Method"] == "EapMoveIn");
            // An empty lot code also fails.
            Assert.False(eap.MoveIn("E1", ""));
        }

        [Fact]
        public void ALotTheMesHasNotAndAnUnknownTaskComeBackAsFailures()
        {
            var eap = StartEap();
            // An empty lot code yields a failed result with an error message, not null.
            var lot = eap.LotCodeCallTask("E1", "");
            Assert.False(lot.IsSuccess);
            Assert.Equal("没找到该设备的任务！", lot.Error.Message);
            // An unknown lot comes back as a failed result, not as an exception.
            var update = eap.UpdateTaskStatus("E1", "L404", (int)TaskStatus.ProductionCompleted);
            Assert.False(update.IsSuccess);
            Assert.Equal("任务不存在!", update.Error.Message);
            // A recipe the cache lacks comes back with null Data.
            Assert.Null(eap.CallRecipe("E1", "R404").Data);
        }

        [Fact]
        public void TrackOutWithoutTheNamedMesResourceFails()
        {
            var eap = StartEap(source: "Resource.MESConfig.Missing");
            // With a source path that names no resource, TrackOut returns false.
            Assert.False(eap.TrackOut("E1", "L1", 1, 0));
        }

        [Fact]
        public void ATaskADeviceRefusesIsAFailure()
        {
            var refused = StartEap().DevicesLoadTask(new[] { "E1" });
            // The virtual device does not take the task; the assertion holds when either the call
            // failed or its data is false.
            Assert.False(refused.IsSuccess || refused.Data);
        }

        [Fact]
        public void ADisabledEapDoesNotRunAndAsksTheMesForNoTask()
        {
            var eap = StartEap(enabled: false);
            // With Enabled false the plug-in is not running even after the project's Start.
            Assert.False(ServerHostManager.GetServerHost().Project.PlugIns.OfType<EapServer>().Single().IsRunning);
            // CallTask gives null, and the empty request list shows that nothing at all reached
            // the MES server.
            Assert.Null(eap.CallTask("E1"));
            Assert.Empty(_mes.Requests);
        }

        private IProject LoadElectronToolKit()
        {
            // No devices are linked and only Init runs; callers start the project themselves.
            var project = Load("ElectronToolKit", "ZALVIRIO.SCADA.ElectronToolKit.ElectronToolKitServer,ZALVIRIO.SCADA.ElectronToolKit.dll",
                "{\"MesServerUrl\":\"" + _mes.Url + "\",\"UserName\":\"etk\",\"Password\":\"pw\",\"ElectornDevices\":{},\"Enabled\":true}");
            project.Init();
            return project;
        }

        [Fact]
        public void ElectronToolKitAsksTheMesForItsOrganisationAndWhetherADeviceMustStop()
        {
            var project = LoadElectronToolKit();
            var command = (ElectronToolKitCommand)project.Commands["ElectronToolKitCommand"];
            project.Start();
            try
            {
                // GetOrg is answered right after Start, while the stop status must wait for the
                // login.
                Assert.Equal(1, command.GetOrg().Single().Id);
                // Start logs in on the module's ticket thread; the stop status is answered from then on.
                bool? stop = null;
                // Up to 50 tries 100 ms apart, about 5 s in all, until IsMesStop returns a value;
                // null means the module has no ticket yet.
                for (int i = 0; i < 50 && stop == null; i++)
                {
                    stop = command.IsMesStop("STOP-1");
                    Thread.Sleep(stop == null ? 100 : 0);
                }
                Assert.True(stop);
                // After login, a device the MES does not report as stopped gives false, not null.
                Assert.False(command.IsMesStop("D1"));
            }
            finally
            {
                project.Stop();
            }
        }

        [Fact]
        public void ClosingTheProjectEndsTheStopStatusPollOfALinkedDevice()
        {
            var io = new IOLinkServer();
            // An NPM device with remote IO enabled, linked below to MES device STOP-1, is what
            // gets its stop status polled.
            io.DAQManager.Devices.Add(new ZALVIRIO.SCADA.IO.NPM.NPMDevice { Name = "Dev1", IsRemoteIOEnable = true });
            io.SaveAs(Path.Combine(_dir, "Modules", "IOLink.scfg"));
            var project = Load("ElectronToolKit", "ZALVIRIO.SCADA.ElectronToolKit.ElectronToolKitServer,ZALVIRIO.SCADA.ElectronToolKit.dll",
                "{\"MesServerUrl\":\"" + _mes.Url + "\",\"UserName\":\"etk\",\"Password\":\"pw\",\"ElectornDevices\":{\"STOP-1\":{\"MesDeviceId\":\"STOP-1\",\"MELLARIADeviceId\":\"IO.Dev1\"}}}",
                "{\"Name\":\"IOLink\",\"RunType\":\"ZALVIRIO.SCADA.IOCore.IOLinkServer,ZALVIRIO.SCADA.IOCore.dll\",\"FileName\":\"Modules/IOLink.scfg\"}");
            project.Init();
            project.Start();
            Func<int> polls = () => _mes.Requests.Count(r => (string)r["Method"] == "GetDeviceStopStatus");
            // Waits up to 10 s for the first poll, so the count taken later starts from a running
            // poll.
            for (int i = 0; i < 100 && polls() == 0; i++) Thread.Sleep(100);
            Assert.True(polls() > 0);
            // Closing the project must end the poll: the count taken now stays the same over the
            // next 4 s.
            ServerHostManager.GetServerHost().CloseProject();
            int count = polls();
            Thread.Sleep(4000);
            Assert.Equal(count, polls());
        }

        [Fact]
        public void AnElectronToolKitStartedAgainUploadsTheBoardsItCaches()
        {
            // Two linked devices with user etk, the same login the other tests use.
            var project = LoadElectronToolKit("etk", 2);
            project.Start();
            // Stop and then Start on the same project; the pause lets the first run's threads end,
            // so an upload seen afterwards comes from the second run.
            project.Stop();
            Thread.Sleep(1500); // the first run's upload threads have ended
            project.Start();
            try
            {
                // A board value written to Dev1's production-data tag is what the module pushes as
                // SMTPickUp.
                var device = ((IOCommand)project.Commands["IOCommand"]).GetDevcieById("IO.Dev1");
                ((ITag)device.IoTags["生产过程数据"]).Value = new ZALVIRIO.SCADA.IO.SMT.SMTBoardData { DeviceId = "M1", Barcode = "B1" };
                Func<bool> uploaded = () => _mes.Requests.Any(r => (string)r["Method"] == "SMTPickUp");
                for (int i = 0; i < 100 && !uploaded(); i++) Thread.Sleep(100);
                Assert.True(uploaded());
            }
            finally
            {
                project.Stop();
            }
        }

        /// <summary>
        /// Loads an ElectronToolKit of the given user over unstarted NPM devices IO.Dev1.., each with its
        /// production-data tag; MES device Mn is IO.Devn. A user with an empty name gets no ticket, so the
        /// MES refuses every board it pushes.
        /// </summary>
        private IProject LoadElectronToolKit(string userName, int devices)
        {
            var io = new IOLinkServer();
            var links = new List<string>();
            // Device n becomes IO.Devn and is linked to MES device Mn, so with devices = 2 the
            // links read M1 to IO.Dev1 and M2 to IO.Dev2.
            for (int n = 1; n <= devices; n++)
            {
                // The devices are created disabled, and tests set their tag values directly.
                var npm = new ZALVIRIO.SCADA.IO.NPM.NPMDevice { Name = "Dev" + n, Enable = false };
                npm.IoTags.Add(new ZALVIRIO.SCADA.IOCore.Tag.DynamicIOTag { Name = "生产过程数据" });
                io.DAQManager.Devices.Add(npm);
                links.Add("\"M" + n + "\":{\"MesDeviceId\":\"M" + n + "\",\"MELLARIADeviceId\":\"IO.Dev" + n + "\"}");
            }
            io.SaveAs(Path.Combine(_dir, "Modules", "IOLink.scfg"));
            var project = Load("ElectronToolKit", "ZALVIRIO.SCADA.ElectronToolKit.ElectronToolKitServer,ZALVIRIO.SCADA.ElectronToolKit.dll",
                "{\"MesServerUrl\":\"" + _mes.Url + "\",\"UserName\":\"" + userName + "\",\"Password\":\"pw\",\"ElectornDevices\":{" + string.Join(",", links) + "}}",
                "{\"Name\":\"IOLink\",\"RunType\":\"ZALVIRIO.SCADA.IOCore.IOLinkServer,ZALVIRIO.SCADA.IOCore.dll\",\"FileName\":\"Modules/IOLink.scfg\"}");
            project.Init();
            return project;
        }

        /// <summary>
        /// Counts recorded MES requests by method name.
        /// </summary>
        private int Pushes(string method) => _mes.Requests.Count(r => (string)r["Method"] == method);

        [Fact]
        public void ABoardTheMesRefusesIsNoLongerPushedOnceTheModuleStops()
        {
            // An empty user name gets no ticket, so the MES refuses the board push.
            var project = LoadElectronToolKit("", 1);
            project.Start();
            var device = ((IOCommand)project.Commands["IOCommand"]).GetDevcieById("IO.Dev1");
            ((ITag)device.IoTags["生产过程数据"]).Value = new ZALVIRIO.SCADA.IO.SMT.SMTBoardData { DeviceId = "M1", Barcode = "B1" };
            // Waits up to 10 s for the first push, then stops the module.
            for (int i = 0; i < 100 && Pushes("SMTPickUp") == 0; i++) Thread.Sleep(100);
            project.Stop();
            int count = Pushes("SMTPickUp");
            // At least one push arrived before Stop, and the count must not grow during the wait
            // that follows.
            Assert.True(count > 0);
            Thread.Sleep(5000); // a refused push waits 3 s before it gives up
            Assert.Equal(count, Pushes("SMTPickUp"));
        }

        [Fact]
        public void ARetriedInspectionBoardCarriesOneEntryPerImage()
        {
            var project = LoadElectronToolKit("", 1);
            project.Start();
            try
            {
                var image = Path.Combine(_dir, "part1.jpg");
                File.WriteAllBytes(image, new byte[] { 1, 2, 3 });
                // An inspection board with one part image of three bytes.
                var board = new ZALVIRIO.SCADA.IO.SMT.AOIBoardData { DeviceId = "M1", Barcode = "B1" };
                board.PartDetectionInfos.Add(new ZALVIRIO.SCADA.IO.SMT.PartDetectionInfo { ImageFileName = image });
                var device = ((IOCommand)project.Commands["IOCommand"]).GetDevcieById("IO.Dev1");
                ((ITag)device.IoTags["生产过程数据"]).Value = board;
                // The image cannot be uploaded (no file server) and the MES refuses the board, so it is tried again.
                for (int i = 0; i < 150 && Pushes("SMTWipMove") < 2; i++) Thread.Sleep(100);
                // The second SMTWipMove is a retry of the same board.
                var retry = _mes.Requests.Where(r => (string)r["Method"] == "SMTWipMove").ElementAt(1);
                // Its ImageInfos must still hold exactly one entry, so retrying does not add the
                // image again.
                var entry = Assert.Single((Newtonsoft.Json.Linq.JArray)retry["Parameters"][0]["data"]["ImageInfos"]);
                Assert.Equal(1, (int)entry["ImageIndex"]);
            }
            finally
            {
                project.Stop();
            }
        }

        [Fact]
        public void BeforeTheModuleLogsInOnlyTheOrganisationIsAnswered()
        {
            // Init without Start, so the module has not logged in.
            var command = (ElectronToolKitCommand)LoadElectronToolKit().Commands["ElectronToolKitCommand"];
            Assert.Equal("Org1", command.GetOrg().Single().Name);
            // Without a ticket the stop status is null.
            Assert.Null(command.IsMesStop("STOP-1"));
            // RefreshMesTick logs in with the given credentials, after which the stop status is
            // answered.
            command.RefreshMesTick("etk", "pw");
            Assert.True(command.IsMesStop("STOP-1"));
        }
    }
}
