/*
 * Drives driver installation. A zip archive is extracted into an IODrives folder under the system
 * temp path, and every file found there is listed in FileInfos with its file version so the user
 * can check them. Installation copies the chosen library files and driver descriptor files into a
 * Drives folder under the current directory. It then registers each descriptor whose driver name
 * is not yet known. ClearTempFiles empties the temp folder afterwards; _tempPath is set only by
 * DecompresFile, so clearing before any extraction does nothing.
 */
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Helper.ZipHelper;
using ZALVIRIO.SCADA.IOCore.Config;
using ZALVIRIO.SCADA.UICore.Workbench;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class DriverInstallationViewModel : UICommon.NotifyPropertyChanged
    {
        #region
        private ObservableCollection<FileInfo> _fileInfos = new ObservableCollection<FileInfo>();
        public ObservableCollection<FileInfo> FileInfos
        {
            get { return _fileInfos; }
            set
            {
                if (_fileInfos != value)
                {
                    _fileInfos = value;
                    OnPropertyChanged(nameof(FileInfos));
                }
            }
        }

        private FileInfo _fileInfo;
        public FileInfo FileInfo
        {
            get { return _fileInfo; }
            set
            {
                if (_fileInfo != value)
                {
                    _fileInfo = value;
                    OnPropertyChanged(nameof(FileInfo));
                }
            }
        }
        public List<IODriveInfo> IODriveInfos { get; private set; }

        private string _tempPath;
        private ZALVIRIO.SCADA.IOCore.Config.DriveInfo _driveInfo;
        private SelectDeviceViewModel selectDeviceViewModel;
        #endregion
        public void DecompresFile(string zipFilePath)
        {
            _tempPath = Path.Combine(Path.GetTempPath(), "IODrives");
            //解压 dll 和 ini 文件
            bool isUnZIP = ZipHelper.Decompress(zipFilePath, _tempPath);
            if (!isUnZIP)
            {
                ScadaWorkbenchManager.ShowMessage("压缩不成功", "提示");
                return;
            }
            // Lists every file in the folder, including ones left by an earlier extraction. It
            // appends to FileInfos without clearing it, so repeated calls can list the same file
            // twice.
            var filePathList = Directory.GetFiles(_tempPath)?.ToList();
            foreach (var filePath in filePathList)
            {
                FileInfo fileInfo = new FileInfo();
                fileInfo.FileName = Path.GetFileName(filePath);
                fileInfo.FilePath = _tempPath;
                FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(filePath);
                fileInfo.VersionInfo = myFileVersionInfo.FileVersion;
                FileInfos.Add(fileInfo);
            }
        }

        public void ClearTempFiles()
        {
            // Deletes only top-level files; subfolders created by the archive remain.
            if (_tempPath != null && Directory.GetFiles(_tempPath) != null)
            {
                var filePathList = Directory.GetFiles(_tempPath)?.ToList();
                foreach (var filePath in filePathList)
                {
                    File.Delete(filePath);
                }
            }
        }

        public void DriverInstallation(List<FileInfo> driverfileInfoList, List<FileInfo> dllfileInfoList)
        {
            List<string> refFileList = new List<string>();
            // Libraries are copied first so refFileList holds every library's relative path before
            // any driver is registered; each registered driver receives the full list. Copies
            // overwrite existing files.
            foreach (var dllInfo in dllfileInfoList)
            {
                string dllPath = Directory.GetCurrentDirectory() + @"\Drives\" + dllInfo.FileName;
                File.Copy(dllInfo.FilePath + @"\" + dllInfo.FileName, dllPath, true);
                refFileList.Add(@"Drives\" + dllInfo.FileName);
            }
            foreach (var driverInfo in driverfileInfoList)
            {
                string driverPath = driverInfo.FilePath + @"\" + driverInfo.FileName;
                string iniPath = Directory.GetCurrentDirectory() + @"\Drives\" + Path.GetFileName(driverPath);
                File.Copy(driverPath, iniPath, true);
                // The descriptor is read as JSON from its temp location, not from the copy just
                // made.
                var jsonRepository = new ZALVIRIO.SCADA.Common.Repository.JsonRepository(driverPath);
                jsonRepository.Load(typeof(ZALVIRIO.SCADA.IOCore.Config.DriveInfo));
                _driveInfo = jsonRepository.Model as ZALVIRIO.SCADA.IOCore.Config.DriveInfo;
                // A driver whose name is already registered is still copied into Drives,
                // overwriting the file there. It is not registered again, and it stays in
                // FileInfos and in the temp folder.
                if (!JudgeDriverExist(_driveInfo.Name)) //不存在驱动
                {
                    var filePath = @"Drives\" + Path.GetFileName(driverPath);
                    // Registered with a path relative to the working directory, matching the copy
                    // made above.
                    IODriveInfo.RegisterDrive(_driveInfo.Name, filePath, _driveInfo.Manufacture, _driveInfo.Category, _driveInfo.Description, refFileList);
                    File.Delete(driverPath);
                    RemoveFile(driverInfo.FileName);
                }
            }
        }



        public void RemoveFile(string fileName)
        {
            // Removes only the first entry with that name; an unknown name does nothing.
            var fileInfo = this.FileInfos.FirstOrDefault(m => m.FileName == fileName);
            if (fileInfo == null)
            {
                return;
            }
            this.FileInfos.Remove(fileInfo);
        }

        public bool JudgeDriverExist(string driverName)
        {
            // Reloads the full driver list on every call, so IODriveInfos reflects the latest
            // registrations. Names are compared exactly and case-sensitively.
            IODriveInfos = IODriveInfo.GetAllDrives();
            var driverInfo = IODriveInfos.FirstOrDefault(m => m.Name == driverName);
            if (driverInfo == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Marks every listed file as checked; UnSelectFilesAll clears the same flag.
        /// </summary>
        public void SelectFilesAll() {
            foreach (var item in FileInfos)
            {
                item.IsCheck = true;
            }
        }

        public void UnSelectFilesAll()
        {
            foreach (var item in FileInfos)
            {
                item.IsCheck = false;
            }
        }
    }
    /// <summary>
    /// Row item for one extracted file. Inside this namespace the name FileInfo resolves to this
    /// class rather than System.IO.FileInfo, because types of the enclosing namespace take
    /// precedence over using directives.
    /// </summary>
    public class FileInfo : UICommon.NotifyPropertyChanged
    {
        #region Property
        private bool _isCheck;
        public bool IsCheck
        {
            get { return _isCheck; }
            set
            {
                if (_isCheck != value)
                {
                    _isCheck = value;
                    OnPropertyChanged(nameof(IsCheck));
                }
            }
        }

        private string _fileName;
        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    OnPropertyChanged(nameof(FileName));
                }
            }
        }

        private string _filePath;
        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (_filePath != value)
                {
                    _filePath = value;
                    OnPropertyChanged(nameof(FilePath));
                }
            }
        }

        private string _versionInfo;
        public string VersionInfo
        {
            get { return _versionInfo; }
            set
            {
                if (_versionInfo != value)
                {
                    _versionInfo = value;
                    OnPropertyChanged(nameof(VersionInfo));
                }
            }
        }
        #endregion
    }
}
