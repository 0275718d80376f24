/*
 * Drives the module installer's view model against a temporary program folder. Each test builds a
 * zip package from a list file and a copied assembly, unpacks it into rows, moves the files and
 * registers them. The constructor points the base-directory setting at the folder; Dispose
 * restores the setting and deletes the folder, so each test starts from an empty program folder.
 * The first test installs, lists, reinstalls and deletes a module, then installs a driver; the
 * second checks that a package lacking the module list is refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ModuleInstallation;
using Newtonsoft.Json.Linq;
using Xunit;
using ZALVIRIO.SCADA.Helper.InstallationHelper;
using ZALVIRIO.SCADA.IOCore.Config;
using FileInfo = ModuleInstallation.FileInfo;

namespace Tests
{
    // The module installer (010): its view model's non-WPF logic, on a program folder the test
    // writes (the program folder is AppContext.BaseDirectory; tests do not run in parallel).
    public class ModuleInstallationTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "modinst-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        /// <summary>
        /// Saved so that Dispose can put the original base directory back.
        /// </summary>
        private readonly object _baseDir = AppContext.GetData("APP_CONTEXT_BASE_DIRECTORY");

        public ModuleInstallationTests()
        {
            Directory.CreateDirectory(_dir);
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", _dir);
        }

        public void Dispose()
        {
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", _baseDir);
            Directory.Delete(_dir, true);
        }

        private string Package(string name, string listFile, string listJson)
        {
            var src = Path.Combine(_dir, "src-" + name);
            Directory.CreateDirectory(src);
            File.WriteAllText(Path.Combine(src, listFile), listJson);
            // A real assembly is packed under the module's name, so the installer has a file whose
            // version information it can read.
            File.Copy(typeof(Installation).Assembly.Location, Path.Combine(src, "Demo.Module.dll"));
            var package = Path.Combine(_dir, name + ".sdpkg");
            ZipFile.CreateFromDirectory(src, package);
            return package;
        }

        /// <summary>
        /// Clears anything left from an earlier unpack before DecompressFile fills FileInfos; the
        /// rows are copied to a list and handed to MoveFile, which must return true.
        /// </summary>
        private static List<FileInfo> Install(ModuleViewModel vm, string package, ModuleViewModel.SignString sign)
        {
            vm.ClearTempFiles();
            vm.DecompressFile(package, sign);
            var rows = vm.FileInfos.ToList();
            Assert.True(vm.MoveFile(rows, sign));
            return rows;
        }

        [Fact]
        public void InstallsAModulePackage_ListsIt_AndDeletesIt()
        {
            // An existing entry with an extra field, used to check that registering and deleting
            // Demo leave other entries and their unknown fields in place.
            File.WriteAllText(Path.Combine(_dir, "Modules.syscfg"), "[{\"Name\":\"IOLink\",\"DevType\":\"A,A.dll\",\"Extra\":1}]");
            var package = Package("Demo", "Modules.syscfg", "[{\"Name\":\"Demo\",\"Description\":\"d\",\"RunType\":\"Demo.Server,Demo.Module.dll\",\"FileName\":\"Modules/Demo.scfg\"}]");
            var vm = new ModuleViewModel();

            var rows = Install(vm, package, ModuleViewModel.SignString.Modules);
            // A fresh install carries no status mark.
            Assert.Null(rows.Single().SignStr);
            Assert.NotNull(rows.Single().VersionInfo);
            vm.ModulesInstallation(rows);
            vm.GetSysModules();
            // The new module is appended after the existing IOLink entry.
            Assert.Equal(new[] { "IOLink", "Demo" }, vm.Modules.Select(m => m.Name));
            Assert.True(File.Exists(Path.Combine(_dir, "Demo.Module.dll")));
            // The same package again is marked as installed.
            vm.ClearTempFiles();
            vm.DecompressFile(package, ModuleViewModel.SignString.Modules);
            Assert.Equal("已安装", vm.FileInfos.Single().SignStr);

            Assert.True(Installation.DeleteModules("Demo"));
            // A second delete finds nothing and returns false.
            Assert.False(Installation.DeleteModules("Demo"));
            vm.GetSysModules();
            Assert.Equal("IOLink", vm.Modules.Single().Name);
            Assert.Equal(1, (int)JArray.Parse(File.ReadAllText(Path.Combine(_dir, "Modules.syscfg")))[0]["Extra"]);

            // A driver package: its description goes to Drives/ and the driver is listed.
            var drives = Install(vm, Package("Drv", "Demo.dcfg", "{\"Name\":\"DemoDrive\",\"Category\":\"PLC\",\"RunType\":\"Demo.Device,Demo.Module.dll\"}"), ModuleViewModel.SignString.Drives);
            vm.DrivesInstallation(drives);
            vm.GetAllDrives();
            Assert.Equal("PLC", vm.DrivesInfos.Single(d => d.Name == "DemoDrive").Category);
            // This is the only driver in the temporary program folder, and its path is stored
            // relative to that folder with a forward slash.
            Assert.Equal("Drives/Demo.dcfg", IODriveInfo.GetAllDrives().Single().FilePath);
            Assert.True(File.Exists(Path.Combine(_dir, "Drives", "Demo.dcfg")));
        }

        [Fact]
        public void APackageWithoutAModuleList_IsRefused()
        {
            var vm = new ModuleViewModel();
            // The install dialog turns this into its "cannot read this file" message.
            Assert.Throws<InvalidDataException>(() => vm.DecompressFile(Package("Bad", "readme.txt", "x"), ModuleViewModel.SignString.Modules));
            // The refused package leaves no rows behind.
            Assert.Empty(vm.FileInfos);
        }
    }
}
