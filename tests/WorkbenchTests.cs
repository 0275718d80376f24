using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Helper.InstallationHelper;

namespace Tests
{
    // The development environment (075): its project jobs through ServerHost, with the modules of
    // the Modules.syscfg it ships (copied beside the tests).
    [Collection("ServerHost")]
    public class WorkbenchTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "workbench-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            ServerHostManager.GetServerHost().CloseProject();
            if (Directory.Exists(_dir))
            {
                Directory.Delete(_dir, true);
            }
        }

        [Fact]
        public void NewProject_TakesEveryListedModule_OpensWithAllOfThem_AndSavesTheirFiles()
        {
            var sysInfos = ServerHostManager.GetModuleSysInfos();
            Assert.Contains("IOLink", sysInfos.Keys);
            var host = ServerHostManager.GetServerHost();
            var projectFile = Path.Combine(_dir, "P1", "P1.sproj");
            Directory.CreateDirectory(Path.GetDirectoryName(projectFile));

            // New (start page), then the module editor adds the modules to the closed project in list order.
            Assert.True(host.CreateProject("P1", "d", projectFile, null));
            host.Project.Init();
            host.CloseProject();
            var ordered = sysInfos.Values.OrderBy(m => m.Index).ToList();
            for (int i = 0; i < ordered.Count; i++)
            {
                Assert.True(Installation.AddProModule(projectFile, new Dictionary<int, string> { { i + 1, ordered[i].Name } }));
            }

            // Open: every module is created from its RunType under the name the project view looks up.
            Assert.True(host.LoadProject(projectFile));
            host.Project.Init();
            Assert.Equal(ordered.Select(m => m.Name), host.Project.PlugIns.Values.Select(p => p.Name));

            // Save all: each module writes its file where the list puts it.
            foreach (var plugIn in host.Project.PlugIns.Values)
            {
                Assert.True(((IPersistence)plugIn).Save(), plugIn.Name);
            }
            Assert.True(host.Project.Save());
            foreach (var info in ordered)
            {
                Assert.True(File.Exists(Path.Combine(_dir, "P1", info.FileName.Replace('\\', Path.DirectorySeparatorChar))), info.FileName);
            }

            Assert.True(host.LoadProject(projectFile));
            Assert.Equal(ordered.Count, host.Project.PlugIns.Count);
            Assert.Equal("d", host.Project.ProjectInfo.Description);
        }
    }
}
