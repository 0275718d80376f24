using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Helper.ZipHelper;
using ZALVIRIO.SCADA.IOCore.Config;
using ZALVIRIO.SCADA.UICore.Workbench;
using InstallationHelper = ZALVIRIO.SCADA.Helper.InstallationHelper;

namespace ModuleInstallation
{
    /// <summary>
    /// 模组与驱动的安装和卸载。安装包（zip）解压到程序目录下的 Temp，每个包一行：
    /// 模组包带 Modules.syscfg（与系统模组列表同格式）和程序集，驱动包带驱动描述文件（*.dcfg）和程序集。
    /// 程序集复制到程序目录，驱动描述文件复制到 Drives 目录。
    /// </summary>
    public class ModuleViewModel : NotifyPropertyChanged
    {
        public enum SignString
        {
            Modules,
            Drives
        }

        private const string InstalledSign = "已安装";
        private ObservableCollection<ModulesInfo> _modules = new ObservableCollection<ModulesInfo>();
        private ObservableCollection<DrivesInfo> _drivesInfos = new ObservableCollection<DrivesInfo>();

        public ModuleViewModel()
        {
            // 取消勾选时清除全部勾选
            FilesIsCheckStatusChanged = isCheck => { if (!isCheck) FileInfosUnSelectedAll(); };
            ModulesIsCheckStatusChanged = isCheck => { if (!isCheck) ModulesUnSelectedAll(); };
            DrivesIsCheckStatusChanged = isCheck => { if (!isCheck) DrivesUnSelectedAll(); };
        }

        /// <summary>
        /// 当前安装或卸载的是模组还是驱动
        /// </summary>
        public SignString Sign { get; set; }

        public Action<bool> FilesIsCheckStatusChanged { get; set; }

        public Action<bool> ModulesIsCheckStatusChanged { get; set; }

        public Action<bool> DrivesIsCheckStatusChanged { get; set; }

        /// <summary>
        /// 已解压的安装包
        /// </summary>
        public ObservableCollection<FileInfo> FileInfos { get; } = new ObservableCollection<FileInfo>();

        public ObservableCollection<ModulesInfo> Modules
        {
            get { return _modules; }
            set
            {
                _modules = value;
                OnPropertyChanged("Modules");
            }
        }

        public ObservableCollection<DrivesInfo> DrivesInfos
        {
            get { return _drivesInfos; }
            set
            {
                _drivesInfos = value;
                OnPropertyChanged("DrivesInfos");
            }
        }

        public ObservableCollection<ModulesInfo> DeleteModules { get; } = new ObservableCollection<ModulesInfo>();

        public ObservableCollection<DrivesInfo> DeleteDrives { get; } = new ObservableCollection<DrivesInfo>();

        private static string TempPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "Temp"); }
        }

        /// <summary>
        /// 解压安装包并加入列表；包中没有模组列表或驱动描述文件时抛出 InvalidDataException
        /// </summary>
        public void DecompressFile(string fileName, SignString sign)
        {
            var dir = Path.Combine(TempPath, Path.GetFileNameWithoutExtension(fileName));
            ZipHelper.Decompress(fileName, dir);
            var files = Directory.GetFiles(dir);
            List<string> names;
            List<string> runTypes;
            bool installed;
            if (sign == SignString.Modules)
            {
                var modules = GetPackageModules(dir);
                names = modules.Select(m => m.Name).ToList();
                runTypes = modules.Select(m => m.RunType).ToList();
                var sysModules = ServerHostManager.GetModuleSysInfos();
                installed = names.Any(sysModules.ContainsKey);
            }
            else
            {
                var drives = files.Where(IsDriveFile).Select(GetDriveInfo).Where(d => d != null).ToList();
                names = drives.Select(d => d.Name).ToList();
                runTypes = drives.Select(d => d.RunType).ToList();
                installed = IODriveInfo.GetAllDrives().Any(d => names.Contains(d.Name));
            }
            if (names.Count == 0)
            {
                throw new InvalidDataException("安装包中没有模组或驱动：" + fileName);
            }
            // 版本取第一个模组或驱动运行程序集的文件版本
            var runFile = runTypes.Select(t => t?.Split(',').Last().Trim()).FirstOrDefault(f => !string.IsNullOrEmpty(f) && File.Exists(Path.Combine(dir, f)));
            FileInfos.Add(new FileInfo(this)
            {
                FileName = Path.GetFileName(fileName),
                FilePath = dir,
                VersionInfo = runFile == null ? null : FileVersionInfo.GetVersionInfo(Path.Combine(dir, runFile)).FileVersion,
                SignStr = installed ? InstalledSign : null,
                IsEnable = true,
                FileDlls = files.Where(f => !IsDriveFile(f) && Path.GetFileName(f) != "Modules.syscfg").ToList()
            });
        }

        /// <summary>
        /// 把安装包的程序集复制到程序目录（驱动描述文件到 Drives）；文件无法写入时提示并返回 false
        /// </summary>
        public bool MoveFile(List<FileInfo> fileInfos, SignString sign)
        {
            try
            {
                foreach (var fileInfo in fileInfos)
                {
                    foreach (var file in fileInfo.FileDlls)
                    {
                        File.Copy(file, Path.Combine(AppContext.BaseDirectory, Path.GetFileName(file)), true);
                    }
                    if (sign == SignString.Drives)
                    {
                        Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Drives"));
                        foreach (var file in Directory.GetFiles(fileInfo.FilePath).Where(IsDriveFile))
                        {
                            File.Copy(file, Path.Combine(AppContext.BaseDirectory, "Drives", Path.GetFileName(file)), true);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                ScadaWorkbenchManager.ShowMessage("文件复制失败，请关闭正在使用这些文件的程序后重试：" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 把安装包中的模组登记到系统模组列表
        /// </summary>
        public void ModulesInstallation(List<FileInfo> fileInfos)
        {
            foreach (var fileInfo in fileInfos)
            {
                InstallationHelper.Installation.InstallModules(GetPackageModules(fileInfo.FilePath));
            }
        }

        /// <summary>
        /// 把安装包中的驱动登记到 IODrives.syscfg，引用文件为包中的程序集
        /// </summary>
        public void DrivesInstallation(List<FileInfo> fileInfos)
        {
            foreach (var fileInfo in fileInfos)
            {
                var refFiles = fileInfo.FileDlls.Select(Path.GetFileName).ToList();
                foreach (var file in Directory.GetFiles(fileInfo.FilePath).Where(IsDriveFile))
                {
                    var drive = GetDriveInfo(file);
                    if (drive != null)
                    {
                        IODriveInfo.RegisterDrive(drive.Name, "Drives/" + Path.GetFileName(file), drive.Manufacture, drive.Category, drive.Description, refFiles);
                    }
                }
            }
        }

        public void GetSysModules()
        {
            Modules = new ObservableCollection<ModulesInfo>(ServerHostManager.GetModuleSysInfos().Values
                .Select(m => new ModulesInfo(this) { Name = m.Name, Description = m.Description }));
        }

        public void GetAllDrives()
        {
            DrivesInfos = new ObservableCollection<DrivesInfo>(IODriveInfo.GetAllDrives()
                .Select(d => new DrivesInfo(this) { Name = d.Name, Category = d.Category }));
        }

        /// <summary>
        /// 清空安装包列表并删除解压的文件
        /// </summary>
        public void ClearTempFiles()
        {
            FileInfos.Clear();
            DeleteTempFile();
        }

        public void DeleteTempFile()
        {
            if (Directory.Exists(TempPath))
            {
                Directory.Delete(TempPath, true);
            }
        }

        public void FileInfosSelectedAll()
        {
            foreach (var fileInfo in FileInfos)
            {
                fileInfo.IsCheck = true;
            }
        }

        public void FileInfosUnSelectedAll()
        {
            foreach (var fileInfo in FileInfos)
            {
                fileInfo.IsCheck = false;
            }
        }

        public void ModulesSelectedAll()
        {
            foreach (var module in Modules)
            {
                module.IsCheck = true;
            }
        }

        public void ModulesUnSelectedAll()
        {
            foreach (var module in Modules)
            {
                module.IsCheck = false;
            }
        }

        public void DrivesSelectedAll()
        {
            foreach (var drive in DrivesInfos)
            {
                drive.IsCheck = true;
            }
        }

        public void DrivesUnSelectedAll()
        {
            foreach (var drive in DrivesInfos)
            {
                drive.IsCheck = false;
            }
        }

        private static List<ModuleSysInfo> GetPackageModules(string dir)
        {
            var repository = new JsonRepository(Path.Combine(dir, "Modules.syscfg"));
            repository.Load(typeof(List<ModuleSysInfo>));
            return repository.Model as List<ModuleSysInfo> ?? new List<ModuleSysInfo>();
        }

        private static bool IsDriveFile(string file)
        {
            return string.Equals(Path.GetExtension(file), ".dcfg", StringComparison.OrdinalIgnoreCase);
        }

        private static ZALVIRIO.SCADA.IOCore.Config.DriveInfo GetDriveInfo(string file)
        {
            var repository = new JsonRepository(file);
            repository.Load(typeof(ZALVIRIO.SCADA.IOCore.Config.DriveInfo));
            return repository.Model as ZALVIRIO.SCADA.IOCore.Config.DriveInfo;
        }
    }
}
