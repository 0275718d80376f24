/*
 * Keeps the list of known projects. The list is persisted as JSON in ProjectList.scfg in the
 * program's base directory and loaded once by the static constructor into
 * CurrentProjectRecordList. Methods that add, rename, delete or create records change the file
 * system and the list directly, and most save the list at once. Opening, closing, creating and
 * running a project is left to handlers of OperateProjectEvent. ProjectRecordItem holds the record
 * to select, RefreshSelectedIndex tells listeners to pick it up, and IsVisibility marks the record
 * of the host's default project.
 */
namespace ZALVIRIO.SCADA.UICore.Project.Model
{
    using Microsoft.VisualBasic.FileIO;
    using Microsoft.Win32;
    using Newtonsoft.Json;
    using ZALVIRIO.SCADA.Common;
    using ZALVIRIO.SCADA.Common.Log;
    using ZALVIRIO.SCADA.Common.PlugIn;
    using ZALVIRIO.SCADA.Common.Repository;
    using ZALVIRIO.SCADA.UICommon;
    using ZALVIRIO.SCADA.UICore.Workbench;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using WForm=System.Windows.Forms;

    [Serializable]
    public class ProjectRecordList : NotifyPropertyChanged
    {
        /// <summary>
        /// Absolute path of the list file, used by every method below that saves.
        /// </summary>
        public static readonly string DefaultSavePath;
        public const string ZipKey = "ZIP_KEY_PLACEHOLDER";
        private ObservableCollection<ProjectRecord> _projectRecords;

        static ProjectRecordList()
        {
            DefaultSavePath = "ProjectList.scfg";
            DefaultSavePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DefaultSavePath);
            // A missing list file gives an empty list; otherwise the file is read through Load,
            // which also marks the default project.
            CurrentProjectRecordList = File.Exists(DefaultSavePath) ? Load(DefaultSavePath) : new ProjectRecordList();
        }

        private ProjectRecordList()
        {
        }

        public event EventHandler RefreshSelectedIndex;
        public event OperateProjectEventHandler OperateProjectEvent;
        public event OperateProjectEventHandler NotifyChangeProName;

        /// <summary>
        /// Swallows any exception from RefreshSelectedIndex handlers, so the list operation that
        /// raised the event still completes.
        /// </summary>
        private void RefreshSelectedIndexEventHandler(object sender, EventArgs e)
        {
            try
            {
                if (RefreshSelectedIndex != null)
                    RefreshSelectedIndex(sender, e);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Handler exceptions are logged and shown to the user instead of reaching the caller, so
        /// the operations below carry on after a failed handler.
        /// </summary>
        internal void FireOperateProjectEvent(ProjectRecord sender, OperateProjectEventArgs e)
        {
            try
            {
                if (OperateProjectEvent != null)
                {
                    OperateProjectEvent(sender, e);
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message + Environment.NewLine + ex.StackTrace;
                Logger.WarnException(ex);
                ScadaWorkbenchManager.ShowException(ex);
            }
        }

        public ObservableCollection<ProjectRecord> ProjectRecords
        {
            // Created lazily, so the getter never returns null, even when the JSON had no
            // collection.
            get { return _projectRecords ?? (_projectRecords = new ObservableCollection<ProjectRecord>()); }
            set
            {
                _projectRecords = value;
                OnPropertyChanged("ProjectRecords");
            }
        }

        [JsonIgnore]
        public static ProjectRecordList CurrentProjectRecordList { get; private set; }

        /// <summary>
        /// Record for RefreshSelectedIndex listeners to select. It is left out of the saved JSON
        /// and reset to null at the start of the add and delete methods.
        /// </summary>
        [JsonIgnore]
        public ProjectRecord ProjectRecordItem;

        public void Save(string filePath)
        {
            var repository = new JsonRepository(filePath, this, false);
            repository.Save();
        }

        public static void Save(ProjectRecordList projectRecordList, string filePath)
        {
            projectRecordList?.Save(filePath);
        }

        /// <summary>
        /// If the repository's model is not a ProjectRecordList, an empty list is returned instead.
        /// </summary>
        public static ProjectRecordList Load(string filePath)
        {
            var repository = new JsonRepository(filePath);
            repository.Load(typeof(ProjectRecordList));
            var projectRecordList = repository.Model as ProjectRecordList ?? new ProjectRecordList();

            var hostFile = ServerHostManager.GetDefaultProject();
            // Only a record whose path equals the host's default project exactly, with case
            // counted, gets IsVisibility true.
            foreach (var projectRecord in projectRecordList.ProjectRecords.ToList())
            {
                projectRecord.IsVisibility = projectRecord.ProjectPath == hostFile;
            }
            return projectRecordList;
        }

        /// <summary>
        /// Records are unique by exact path, so an existing one is selected and returned. A new
        /// record takes the file name without extension as Name, plus the file's creation and
        /// last-write times, and the list is saved. A missing file returns null and leaves nothing
        /// selected.
        /// </summary>
        public ProjectRecord AddProjectRecord(string projectPath, string description)
        {
            ProjectRecordItem = null;
            if (!File.Exists(projectPath))
                return null;

            var proName = Path.GetFileNameWithoutExtension(projectPath);
            if (ProjectRecords.Any(m => m.ProjectPath == projectPath))
            {
                ProjectRecordItem = ProjectRecords.First(m => m.ProjectPath == projectPath);
                RefreshSelectedIndexEventHandler(this, new EventArgs());
                return ProjectRecords.First(m => m.ProjectPath == projectPath);
            }

            if (ProjectRecords.All(m => m.ProjectPath != projectPath))
            {
                var projectRecord = new ProjectRecord();
                var fi = new FileInfo(projectPath);
                projectRecord.Name = proName;
                projectRecord.CreateTime = ChangeDateTimeToString(fi.CreationTime);
                projectRecord.ModifyTime = ChangeDateTimeToString(fi.LastWriteTime);
                projectRecord.Description = description;
                projectRecord.ProjectPath = projectPath;
                ProjectRecords.Add(projectRecord);
                Save(DefaultSavePath);

                ProjectRecordItem = projectRecord;
                RefreshSelectedIndexEventHandler(this, new EventArgs());
                return projectRecord;
            }
            return null;
        }

        /// <summary>
        /// Works like the overload above, but name, description and times come from the project
        /// file itself, read as a ProjectRecord. If the file doesn't deserialize to one, null is
        /// returned and nothing is added.
        /// </summary>
        public ProjectRecord AddProjectRecord(string projectPath)
        {
            ProjectRecordItem = null;
            if (!File.Exists(projectPath))
                return null;

            if (ProjectRecords.Any(m => m.ProjectPath == projectPath))
            {
                ProjectRecordItem = ProjectRecords.First(m => m.ProjectPath == projectPath);
                RefreshSelectedIndexEventHandler(this, new EventArgs());
                return ProjectRecords.First(m => m.ProjectPath == projectPath);
            }

            if (ProjectRecords.All(m => m.ProjectPath != projectPath))
            {
                var repository = new JsonRepository(projectPath);
                repository.Load(typeof(ProjectRecord));
                if (repository.Model is ProjectRecord projectRecords)
                {
                    var projectRecord = new ProjectRecord();
                    projectRecord.Name = projectRecords.Name;
                    projectRecord.Description = projectRecords.Description;
                    // The stored time strings are parsed and reformatted into the
                    // ChangeDateTimeToString form; Convert.ToDateTime throws on a string it cannot
                    // parse.
                    projectRecord.CreateTime = ChangeDateTimeToString(Convert.ToDateTime(projectRecords.CreateTime));
                    projectRecord.ModifyTime = ChangeDateTimeToString(Convert.ToDateTime(projectRecords.ModifyTime));
                    projectRecord.ProjectPath = projectPath;
                    ProjectRecords.Add(projectRecord);
                    Save(DefaultSavePath);

                    ProjectRecordItem = projectRecord;
                    RefreshSelectedIndexEventHandler(this, new EventArgs());
                    return projectRecord;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes one of two paths. If the server's open project is this file, only its live
        /// ProjectInfo is renamed and saved, ChangeProjectHeader is raised when the name changes,
        /// and the record keeps its path. Otherwise the folder and the .sproj file are moved and
        /// the file's ProjectInfo is rewritten.
        /// </summary>
        public void ChangeProjectRecord(string oldFilePath, string oldName, string newName, string projectDescription, string oldDir, string newDir)
        {
            // This lookup ignores case, but the open-project test below compares paths exactly.
            var projectRecord = ProjectRecords.FirstOrDefault(m => m.ProjectPath.ToLower() == oldFilePath.ToLower());
            if (projectRecord == null)
                return;

            var server = ServerHostManager.GetServerHost();
            // Both file names use newDir because Directory.Move runs first. For example, renaming
            // A in dir1 to B in dir2 moves dir1 to dir2, then dir2\A.sproj to dir2\B.sproj.
            var oldFile = newDir + "\\" + oldName + ".sproj";
            var newFile = newDir + "\\" + newName + ".sproj";

            projectRecord.Description = projectDescription;
            projectRecord.Name = newName;
            projectRecord.ModifyTime = ChangeDateTimeToString(DateTime.Now);
            if (server.Project != null && server.Project.ProjectFullPath == oldFilePath)
            {
                if (server.Project != null && newName != oldName)
                {
                    var project = ServerHostManager.GetServerHost().Project;
                    FireOperateProjectEvent(new ProjectRecord() { Name = project.Name, ProjectPath = project.ProjectFullPath },
                    new OperateProjectEventArgs(newName, oldName, Operate.ChangeProjectHeader));
                }
                server.Project.ProjectInfo.Description = projectDescription;
                server.Project.ProjectInfo.Name = newName;
                server.Project.Save();
                Save(DefaultSavePath);
                return;
            }
            // Set before the moves, so AddProjectRecord below finds this record by its new path
            // and only selects it instead of adding a second one.
            projectRecord.ProjectPath = newFile;
            try
            {
                if (oldDir != newDir)
                {
                    Directory.Move(oldDir, newDir);
                }
                if (oldFile != newFile)
                    File.Move(oldFile, newFile);
                var repository = new JsonRepository(newFile);
                repository.Load(typeof(ProjectInfo));
                var result = repository.Model as ProjectInfo;
                result.Name = newName;
                result.Description = projectDescription;
                result.ModifyTime = DateTime.Now;
                repository.Save();

                Save(DefaultSavePath);
                AddProjectRecord(newDir + "\\" + newName + ".sproj");
                RefreshSelectedIndexEventHandler(this, new EventArgs());
            }
            catch (Exception ex)
            {
                // If a move or rewrite fails, the record keeps its new name and path in memory,
                // and the server's current project is exited and disposed.
                MessageBox.Show(ex.Message);

                (server.Project as IController)?.Exit();
                (server.Project as IDisposable)?.Dispose();


            }
        }
        /// <summary>
        /// Walks up the visual tree from source until it reaches an element of exactly type T, not
        /// a subclass, or null.
        /// </summary>
        private static DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);
            return source;
        }

        /// <summary>
        /// Runs the whole removal synchronously on the application's dispatcher. An unknown path
        /// removes nothing but still saves the list.
        /// </summary>
        public void DeleteProjectRecord(string projectPath)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                ProjectRecordItem = null;
                var projectRecord = ProjectRecords.FirstOrDefault(m => m.ProjectPath.ToLower() == projectPath.ToLower());
                var index = ProjectRecords.IndexOf(projectRecord);
                var totalOne = ProjectRecords.Count;
                if (projectRecord != null)
                {
                    ProjectRecords.Remove(projectRecord);
                    Save(DefaultSavePath);

                    // Selects a neighbour after removal. With 3 records, deleting index 2 selects
                    // the new index 1, and deleting index 0 selects the new index 0 (formerly 1);
                    // deleting the only record selects nothing.
                    if (totalOne != 1)
                    {
                        if (totalOne > 1 && index == totalOne - 1)
                            ProjectRecordItem = ProjectRecords[index - 1];
                        else
                            ProjectRecordItem = ProjectRecords[index];
                    }

                    RefreshSelectedIndexEventHandler(this, new EventArgs());
                    return;
                }
                Save(DefaultSavePath);
            });
        }

        /// <summary>
        /// Iterates over a copy so records can be removed inside the loop. Each removed record
        /// raises CloseProjectWithoutSave for its path, and the list is saved once at the end.
        /// </summary>
        public void ClearNotValidProject()
        {
            foreach (var projectRecord in ProjectRecords.ToArray())
            {
                if (!File.Exists(projectRecord.ProjectPath))
                {
                    ProjectRecords.Remove(projectRecord);
                    FireOperateProjectEvent(projectRecord, new OperateProjectEventArgs(projectRecord.ProjectPath, Operate.CloseProjectWithoutSave));
                }
            }
            Save(DefaultSavePath);
        }

        /// <summary>
        /// A missing project file offers to delete the record instead. Otherwise the path becomes
        /// the host's default project, and only the record matching both name and path is marked
        /// visible.
        /// </summary>
        public void SetActiveProject(ProjectRecord projectRecord)
        {
            if (!File.Exists(projectRecord.ProjectPath))
            {
                if (MessageBox.Show("工程文件不存在，是否删除工程记录", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    DeleteProjectRecord(projectRecord.ProjectPath);
                }
                return;
            }
            ServerHostManager.SetDefaultProject(projectRecord.ProjectPath);
            foreach (var record in ProjectRecords.ToList())
            {
                if (record.Name==projectRecord.Name & record.ProjectPath==projectRecord.ProjectPath)
                {
                    record.IsVisibility = true;
                }
                else
                {
                    record.IsVisibility = false;
                }
            }
        }

        /// <summary>
        /// Writes or removes the auto-start value that points at MELLARIARun.exe in the program's
        /// startup folder. Any error, such as a denied registry write, is only logged.
        /// </summary>
        public static void AutoRun(bool isAutoRun)
        {
            var filepath = WForm.Application.StartupPath + "\\MELLARIARun.exe";
            try
            {
                RegistryKey run = GerRk();
                if (run != null)
                {
                    if (isAutoRun)
                    {
                        run.SetValue("SIESCADAAutoRun", filepath);
                    }
                    else
                    {
                        run.DeleteValue("SIESCADAAutoRun", false);
                    }
                    run.Close();
                }
            }
            catch (Exception)
            {
                Logger.Error("设置默认工程开机自动运行失败");
            }
        }

        /// <summary>
        /// Windows 10 and later, or version 6.2 (Windows 8), use the 32-bit-view Run key under
        /// HKEY_LOCAL_MACHINE; other versions use the current user's Run key. Either key is created
        /// if missing.
        /// </summary>
        private static RegistryKey GerRk()
        {
            Version ver = Environment.OSVersion.Version;
            if (ver.Major >= 10 || (ver.Major == 6 && ver.Minor == 2))
            {

                return Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\Currentversion\\Run", true) ?? Registry.LocalMachine.CreateSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\Currentversion\\Run");
            }
            return Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true) ?? Registry.CurrentUser.CreateSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run");
        }

        /// <summary>
        /// Stops without creating anything when the folder can't be prepared.
        /// </summary>
        public void CreateProjectRecord(string directoryPath, string filePath, string description)
        {
            if (!CreateDirectory(directoryPath))
                return;
            CreateProject(filePath, description);
        }

        /// <summary>
        /// An existing folder is replaced only after the user confirms: it goes to the recycle bin
        /// and is recreated. Cancelling, or a failed delete, returns false.
        /// </summary>
        private bool CreateDirectory(string directoryPath)
        {
            if (Directory.Exists(directoryPath))
            {
                if (MessageBox.Show("文件已经存在，是否覆盖", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                    try
                    {
                        FileSystem.DeleteDirectory(directoryPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("文件覆盖失败，失败具体原因：" + ex.Message);
                        return false;
                    }
                    Directory.CreateDirectory(directoryPath);
                }
                else
                  return false;
            }
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            return true;
        }

        /// <summary>
        /// An existing record for the path, matched ignoring case, is first closed without saving
        /// and removed. Handlers of the CreateProject event must produce the file, because
        /// AddProjectRecord adds a record only for a file that exists.
        /// </summary>
        public void CreateProject(string filePath, string description)
        {
            var projectRecord = ProjectRecords.FirstOrDefault(m => m.ProjectPath.ToLower() == filePath.ToLower());
            if (projectRecord != null)
            {
                FireOperateProjectEvent(projectRecord, new OperateProjectEventArgs(filePath, Operate.CloseProjectWithoutSave, description));
                DeleteProjectRecord(filePath);

            }
            FireOperateProjectEvent(new ProjectRecord(), new OperateProjectEventArgs(filePath, Operate.CreateProject, description) { NewName = Path.GetFileNameWithoutExtension(filePath) });
            AddProjectRecord(filePath, description);
        }
        /// <summary>
        /// First clears the host's default project if this record is the visible one. List-only
        /// removes the record and raises CloseProjectNeedSave. With-files closes the project
        /// without saving, sends the folder holding the project file to the recycle bin (failures
        /// are logged) and removes the record. When both flags are equal, only the default is
        /// cleared.
        /// </summary>
        public void DeleteProjectRecordFiles(string projectPath, bool isDeleteOnlyList, bool isDeleteWithFiles)
        {
            if (projectPath == null)
                return;
            var projectRecord = ProjectRecords.FirstOrDefault(m => m.ProjectPath == projectPath);
            if (projectRecord != null && projectRecord.IsVisibility)
            {
                ServerHostManager.SetDefaultProject("");
            }
            if (isDeleteOnlyList && !isDeleteWithFiles)
            {
                DeleteProjectRecord(projectPath);
                FireOperateProjectEvent(projectRecord, new OperateProjectEventArgs(projectPath, Operate.CloseProjectNeedSave));
                return;
            }
            if (!isDeleteOnlyList & isDeleteWithFiles)
            {
                var projectDirectory = Path.GetDirectoryName(projectPath);
                if (projectDirectory == null)
                    return;
                if (Directory.Exists(projectDirectory))
                {
                    FireOperateProjectEvent(projectRecord, new OperateProjectEventArgs(projectPath, Operate.CloseProjectWithoutSave));
                    try
                    {
                        if (Directory.Exists(projectDirectory))
                        {
                            FileSystem.DeleteDirectory(projectDirectory, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("删除工程文件失败，详细错误：" + ex.Message);
                    }
                }
                DeleteProjectRecord(projectPath);
            }
        }

        /// <summary>
        /// currentProjectRecord stays null, so every event here is raised with a null sender.
        /// </summary>
        public void OpenProject(string projectPath)
        {
            ProjectRecord currentProjectRecord = null;
            if (!File.Exists(projectPath))
            {
                var continute = false;
                 
                // Dispatcher.Invoke is synchronous, so the flag set inside the dialog callback is
                // ready when it is checked below.
                Application.Current.Dispatcher.Invoke(()=> {
                if (MessageBox.Show("工程文件不存在，是否删除工程记录", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK)
                {
                        continute = true;

                    }
                    return;
                });
                if (continute)
                {
                    if (currentProjectRecord != null)
                    {
                        FireOperateProjectEvent(currentProjectRecord, new OperateProjectEventArgs(currentProjectRecord.ProjectPath, Operate.CloseProjectWithoutSave));
                    }
                    DeleteProjectRecord(projectPath);
                    FireOperateProjectEvent(currentProjectRecord, new OperateProjectEventArgs(projectPath, Operate.CloseProjectNeedSave));
                }
                return;
            }
            FireOperateProjectEvent(currentProjectRecord, new OperateProjectEventArgs(projectPath, Operate.OpenProject));
        }

        public void RunProject(ProjectRecord projectRecord)
        {
            FireOperateProjectEvent(projectRecord, new OperateProjectEventArgs(projectRecord.ProjectPath, Operate.RunProject, projectRecord.Description));
        }

        /// <summary>
        /// Returns true when some record's path equals filePath exactly and that file deserializes
        /// as a ProjectRecord. The file is loaded once per record, and an empty list returns false
        /// without reading it.
        /// </summary>
        public bool JudegtFileExist(string filePath)
        {
            var value = false;
            foreach (var projectrecord in ProjectRecords)
            {
                var repository = new JsonRepository(filePath);
                repository.Load(typeof(ProjectRecord));
                if (repository.Model is ProjectRecord projectRecord)
                {
                    if (projectrecord.ProjectPath == filePath)
                    {
                        value = true;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Matches the file name without extension, with case counted. The first match wins, and
        /// null means none matched.
        /// </summary>
        public string GetProjectPath(string fileName)
        {
            foreach (var projectRecord in ProjectRecords)
            {
                if (Path.GetFileNameWithoutExtension(projectRecord.ProjectPath) == fileName)
                {
                    return projectRecord.ProjectPath;
                }
            }
            return null;
        }


        /// <summary>
        /// Formats as year年month月day日 hour:minute:second with only the seconds zero-padded; for
        /// example, hour 9, minute 5 and second 7 give "9:5:07" after the date part.
        /// </summary>
        private string ChangeDateTimeToString(DateTime data)
        {
            string realTime = "";
            string stringDataSecond = "";
            if (data.Second < 10)
            {
                string time = "0" + data.Second.ToString();
                if (time.Contains("."))
                {
                    stringDataSecond = time.Split('.')[0];
                }
                else
                {
                    stringDataSecond = time;
                }
            }
            else { stringDataSecond = data.Second.ToString(); }
            realTime = data.Year.ToString() + "年" + data.Month.ToString() + "月" + data.Day.ToString() + "日"
                + " " + data.Hour.ToString() + ":" + data.Minute.ToString() + ":" + stringDataSecond;
            return realTime;
        }

    }
}
