/*
 * Shows the shared list of project records in a grid (MyDataGrid) and runs project actions on the
 * selected row through routed command handlers: create, add, open, close, run, rename, delete, set
 * active, back up to a package and restore from one. The page binds to the shared
 * ProjectRecordList instance as its DataContext and subscribes to that list's RefreshSelectedIndex
 * event, so the list can move the grid's selection; Dispose removes the subscription and
 * unregisters the page from ViewManager under the same Id it registered with. Saving before a run
 * and opening a project run on a background task, and their follow-up work is sent back to the UI
 * thread through the Dispatcher. When ScadaWorkbenchManager reports the SMOM environment, the
 * close button is hidden, open/close commands are disabled, double-click opening is ignored, and
 * the context menu gets a module submenu that opens module views for the selected project.
 */
using Microsoft.Win32;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.InstallationHelper;
using ZALVIRIO.SCADA.Helper.ZipHelper;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Controls.Buttons;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICore.Project.Model;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZALVIRIO.SCADA.UICore.Project.View
{
    /// <summary>
    /// StartPage.xaml 的交互逻辑
    /// </summary>
    public partial class StartPage : ZALVIRIO.SCADA.UICommon.Controls.BaseMELLARIAUserControl, IDisposable, IUIModule
    {
        /// <summary>
        /// 工程记录列表
        /// </summary>
        public ProjectRecordList ProjectRecordList { get; private set; }

        /// <summary>
        /// 标识
        /// </summary>

        public string Id { get; set; }

        /// <summary>
        /// Module display name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Project path.
        /// </summary>
        public string ProjectPath
        {
            // Returns an empty string whatever row is selected; the selected project's path is
            // read through SelectedRecord or MyDataGrid.SelectedItem instead.
            get { return string.Empty; }
        }
        /// <summary>
        /// 获取选中ProjectRecord
        /// </summary>
        public ProjectRecord SelectedRecord
        {
            // Null when nothing is selected or the selected row is not a ProjectRecord, so callers
            // must check before reading ProjectPath.
            get { return MyDataGrid.SelectedItem as ProjectRecord; }
        }

        /// <summary>
        /// 添加工程Command
        /// </summary>
        public static RoutedUICommand AddProjectRecordCommand = new RoutedUICommand();

        /// <summary>
        /// 清空不可用工程记录Command
        /// </summary>
        public static RoutedUICommand ClearProjectRecordCommand = new RoutedUICommand();

        /// <summary>
        /// 设置当前工程Command
        /// </summary>
        public static RoutedUICommand SetActiveProjectRecordCommand = new RoutedUICommand();

        /// <summary>
        /// Like the commands above, these are static, so every StartPage instance shares the same
        /// command objects and bindings match them by reference.
        /// </summary>
        public static RoutedUICommand BackUpProjectRecordCommand = new RoutedUICommand();

        public static RoutedUICommand RecoveryProjectRecordCommand = new RoutedUICommand();

        public static RoutedUICommand OpenProjectDirectoryCommand = new RoutedUICommand();

        public static RoutedUICommand RunProjectCommand = new RoutedUICommand();
        public static RoutedUICommand DeleteCommand = new RoutedUICommand();
        public static RoutedUICommand ChangeProjectCommand = new RoutedUICommand();
        public static RoutedUICommand CloseProjectCommand = new RoutedUICommand();
        public static RoutedUICommand EditModuleCommand =new RoutedUICommand(); 
        public static RoutedUICommand DeployCommand = new RoutedUICommand();
        public static RoutedUICommand GatewayCommand = new RoutedUICommand();

        /// <summary>
        /// Gets one entry per RegisterMenuItem call, kept next to the visible CustomMenuItem that
        /// call adds to the grid's context menu.
        /// </summary>
        private List<CustomMenuItems> _customMenuItems = new List<CustomMenuItems>();
        /// <summary>
        /// Null until a selection change in the SMOM environment fills it; TempMenuItem_Click
        /// searches it with First, which throws if no module's display name matches the clicked
        /// header.
        /// </summary>
        private List<ModuleInfo> _currentModuleInfos;
        /// <summary>
        /// Default constructor.
        /// </summary>
        public StartPage()
        {
            // Must run first, because the lines after it use MyDataGrid and CloseProjectBtn, which
            // exist only once the markup is loaded.
            InitializeComponent();
            // Uses the shared CurrentProjectRecordList, so edits made through this page show up
            // for any other user of that same instance.
            ProjectRecordList = ProjectRecordList.CurrentProjectRecordList;
            // The shared list outlives the page, so Dispose has to remove this handler or the list
            // keeps calling into a disposed page.
            ProjectRecordList.RefreshSelectedIndex += RefreshSelectedIndex;
            // Bindings in the markup resolve against the record list, not against the page itself.
            DataContext = ProjectRecordList;
            MyDataGrid.Focus();
            //设置默认选中的工程
            SetDefaultProjectSelected();
            //设置Id
            Id = typeof(StartPage).FullName;
            // Id is set on the line above and must be set before RegisterUI, because Dispose
            // unregisters by this same Id.
            DisplayName = "工程管理器";
            ViewManager.RegisterUI(Id, this);

            // In the SMOM environment, projects cannot be closed from this page;
            // CanExecuteOpenClose also blocks open/close there.
            if(ScadaWorkbenchManager.IsSMOMEnvironment())
            {
                this.CloseProjectBtn.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 设置默认选中的工程
        /// </summary>
        private void SetDefaultProjectSelected()
        {
            // The first record with IsVisibility set is treated as the active project;
            // ExecuteSetActiveProjectRecord turns this flag on and off. If no record has it, the
            // grid selection is left unchanged.
            var dv = ProjectRecordList.ProjectRecords.FirstOrDefault(item => item.IsVisibility);
            if (dv != null)
            {
                MyDataGrid.SelectedIndex = ProjectRecordList.ProjectRecords.IndexOf(dv);
            }
        }

        /// <summary>
        /// Part of IUIModule; no start-up parameters are used.
        /// </summary>
        public void Init(object[] paramers)
        {
        }

        /// <summary>
        /// 权限控制
        /// </summary>
        /// <returns></returns>
        private bool CheckCanExecute()
        {
            // Always true, so each CanExecute handler that calls it depends only on its own extra
            // conditions.
            return true;
        }

        #region Command
        /// <summary>
        /// CanExecute不需要选中任何工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteNew(object sender, CanExecuteRoutedEventArgs e)
        {
            // Used by commands that can run with nothing selected and no open project, such as
            // creating a new project.
            e.CanExecute = true;
        }

        /// <summary>
        /// CanExecute不需要选中任何工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteNoNeedSelect(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CheckCanExecute();
        }

        /// <summary>
        /// CanExecute需要选中工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteNeedSelect(object sender, CanExecuteRoutedEventArgs e)
        {
            // Starts from the permission result and turns it off when nothing is selected. If
            // MyDataGrid is still null during loading, the check is skipped and the result stays
            // true.
            var old = CheckCanExecute();
            if (old && MyDataGrid!=null && MyDataGrid.SelectedItems.Count <= 0)
            {
                old = false;
            }

            e.CanExecute = old;
        }

        /// <summary>
        /// CanExecute需要选中工程或已打开工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanExecuteOpenClose(object sender, CanExecuteRoutedEventArgs e)
        {
            // In the SMOM environment, open/close commands are off whatever the selection;
            // otherwise the same rule as CanExecuteNeedSelect applies.
            if(ScadaWorkbenchManager.IsSMOMEnvironment())
            {
                e.CanExecute = false;
                return;
            }
            CanExecuteNeedSelect(sender, e);
        }

        private void CanExecuteCloseProject(object sender, CanExecuteRoutedEventArgs e)
        {
            var old = CheckCanExecute();
            // Close is enabled only while the server host has a loaded project, whatever row is
            // selected.
            if (ServerHostManager.GetServerHost().Project == null)
            {
                old = false;
            }
            e.CanExecute = old;
        }

        /// <summary>
        /// 注册我自定义的右键菜单项。
        /// </summary>
        /// <param name="name">上下菜单项的名称</param>
        /// <param name="executeCommand">执行方法</param>
        /// <param name="iconPath">图标路径</param>
        public void RegisterMenuItem(string name, DelegateCommand executeCommand, string iconPath)
        {
            // Lets other code add an entry to the grid's right-click menu; each entry is also
            // recorded in _customMenuItems.
            CustomMenuItems item = new CustomMenuItems()
            {
                Header = name,
                Action = executeCommand,
            };

            // The command's can-execute delegate always returns true, so added menu entries are
            // never greyed out by this page.
            var unicmd = new UICommand(executeCommand, () => { return true; }, null, name) { Icon = iconPath };
            CustomMenuItem menu_item = new CustomMenuItem() { UICommand = unicmd };
            _customMenuItems.Add(item);
            //再插入自己定义的项到菜单。
            MyDataGrid.ContextMenu.Items.Add(menu_item);
        }

        public void RegisterButton(UICommand uICommand)
        {
            // Adds a toolbar-style button to the OpenGateway panel, driven by the given UICommand.
            IconButton iconBtn = new IconButton() { UICommand = uICommand };
            OpenGateway.Children.Add(iconBtn);
        }

        /// <summary>
        /// 更改启动页已修改工程的修改时间
        /// </summary>
        public void AlterModifyTime()
        {
            // Runs on the UI thread through Dispatcher.Invoke, so it can be called from a
            // background task; when called from code already on the UI thread, such as
            // OpenProject's follow-up, it runs in place.
            Dispatcher.Invoke(() =>
            {
                IProject project = ServerHostManager.GetServerHost().Project;
                if (project == null)
                {
                    return;
                }

                // Stamps the open project's in-memory info with the current time, then copies that
                // time to the matching record.
                project.ProjectInfo.ModifyTime = DateTime.Now;
                // The record is matched by exact path string; a differently written path to the
                // same file is not found, and nothing is saved.
                var dv = ProjectRecordList.ProjectRecords.FirstOrDefault(m => m.ProjectPath == project.ProjectFullPath);
                if (dv == null)
                {
                    return;
                }

                // The record stores display text, not a DateTime; see ChangeDateTimeToString for
                // the format.
                dv.ModifyTime = ChangeDateTimeToString(project.ProjectInfo.ModifyTime);
                // Saves the whole record list to its default file so the new time survives a
                // restart.
                ProjectRecordList.Save(ProjectRecordList.DefaultSavePath);
            });
        }

        /// <summary>
        /// 增加工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteAddProjectRecord(object sender, ExecutedRoutedEventArgs e)
        {
            // Only .sproj project files can be picked; the file is registered as a record, not
            // opened.
            OpenFileDialog fileDialog = new OpenFileDialog
            {
                Filter = "MELLARIA Project(*.sproj)|*.sproj"
            };
            if (fileDialog.ShowDialog() == true)
            {
                try
                {
                    // After a successful add, the last grid row is selected. Failures, such as a
                    // bad file, go to ShowException instead of escaping the command.
                    ProjectRecordList.AddProjectRecord(fileDialog.FileName);
                    if (MyDataGrid.Items.Count > 0)
                    {
                        MyDataGrid.SelectedItem = MyDataGrid.Items[MyDataGrid.Items.Count - 1];
                    }
                }
                catch (Exception ex)
                {
                    ScadaWorkbenchManager.ShowException(ex);
                }
            }
        }

        /// <summary>
        /// 运行工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ExecuteRunProject(object sender, ExecutedRoutedEventArgs e)
        {
            // A selected record with a path is required even when F5 or a button later runs the
            // already open project instead.
            ProjectRecord projectRecord = MyDataGrid.SelectedItem as ProjectRecord;
            bool saveAllFlag = false;
            if (projectRecord == null || string.IsNullOrEmpty(projectRecord.ProjectPath))
            {
                ScadaWorkbenchManager.ShowMessage("没有可运行的工程");
                return;
            }
            // SaveAll runs off the UI thread and writes its result into saveAllFlag; the follow-up
            // reads that flag on the UI thread after the save task ends. If saving fails (false),
            // the run is abandoned.
            Task.Factory.StartNew(() => { saveAllFlag = ScadaWorkbenchManager.SaveAll(projectRecord.ProjectPath); }).ContinueWith(t =>
                //运行工程前，先保存
                this.Dispatcher.Invoke(() =>
                {
                    if (!saveAllFlag)
                    {
                        return;
                    }

                    //选中工程再按F5，运行已经卡死的那个，而不是选中工程
                    if (sender?.ToString() == "F5" || e?.OriginalSource is Button)
                    {
                        var project = ServerHostManager.GetServerHost().Project;
                        project = ServerHostManager.GetServerHost().Project;
                        if (project != null)
                        {
                            // A temporary record is built from the open project's name and path
                            // only for the run; it is not added to the list.
                            ProjectRecordList.RunProject(new ProjectRecord
                            {
                                Name = project.Name,
                                ProjectPath = project.ProjectFullPath
                            });
                            return;
                        }
                    }

                    if (projectRecord == null)
                    {
                        MessageBox.Show("未选择运行工程或未打开工程");
                        return;
                    }

                    ProjectRecordList.RunProject(projectRecord);
                }));

        }

        /// <summary>
        /// 关闭工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteCloseProject(object sender, ExecutedRoutedEventArgs e)
        {
            // Does not close anything itself: it raises the list's operate-project event with
            // CloseProjectNeedSave and the open project's path, and whatever handles that event
            // does the close.
            var iproject = ServerHostManager.GetServerHost().Project;
            if (iproject != null)
            {
                ProjectRecordList.FireOperateProjectEvent(new ProjectRecord()
                {
                    Name = iproject.Name,
                    ProjectPath = iproject.ProjectFullPath
                }, new OperateProjectEventArgs(iproject.ProjectFullPath,
                    Operate.CloseProjectNeedSave, ""));
            }
        }

        /// <summary>
        /// 打开工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteOpenProjectRecord(object sender, ExecutedRoutedEventArgs e)
        {
            // Same path as double-clicking a row, but without the SMOM check, which
            // CanExecuteOpenClose handles for this command.
            OpenProject();
        }


        /// <summary>
        /// 编辑模组
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteEditModule(object sender, ExecutedRoutedEventArgs e)
        {
            // Refuses to edit modules of the project that is open right now, compared by exact
            // path.
            var project = ServerHostManager.GetServerHost().Project;
            ProjectRecord selectItem = MyDataGrid.SelectedItem as ProjectRecord;
            if (project != null)
            {
                if (project.ProjectFullPath == selectItem?.ProjectPath)
                {
                    ScadaWorkbenchManager.ShowMessage("当前文件正在打开模组无法编辑!", "提示");
                    return;
                }
            }
            string projectFullPath = selectItem?.ProjectPath;
            // With no selection the path is null, File.Exists returns false, and the user gets the
            // missing-file message instead of an exception.
            if (!File.Exists(projectFullPath))
            {
                ScadaWorkbenchManager.ShowMessage("不存在工程文件:" + projectFullPath, "错误");
                return;
            }
            // The module editor gets the project file path and is shown through the workbench's
            // window service.
            ModuleEdit editView = new ModuleEdit(projectFullPath);
            ScadaWorkbenchManager.ShowWindow(editView.CreateWindowSetting());
        }

        /// <summary>
        /// 修改工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteChangeProject(object sender, ExecutedRoutedEventArgs e)
        {
            var project = ServerHostManager.GetServerHost().Project;
            ProjectRecord selectRecord = MyDataGrid.SelectedItem as ProjectRecord;
            // Renaming the open project is refused, compared by exact path.
            if (project != null && project.ProjectFullPath == selectRecord.ProjectPath)
            {
                ScadaWorkbenchManager.ShowMessage("当前文件正在打开，无法修改!", "提示");
                return;
            }
            string projectFullPath = selectRecord?.ProjectPath;
            string oldName = selectRecord?.Name;
            if (!File.Exists(projectFullPath))
            {
                ScadaWorkbenchManager.ShowMessage("不存在工程文件:" + projectFullPath, "错误");
                return;
            }
            // The dialog starts filled from the selected record; its ResultString is read as soon
            // as ShowWindow returns, and anything but CONFIRM cancels the change.
            CreateProjectView newProjectView = new CreateProjectView(selectRecord);
            ScadaWorkbenchManager.ShowWindow(newProjectView.CreateWindowSetting("修改工程"));
            if (newProjectView.ResultString != ResultString.CONFIRM)
            {
                return;
            }
            string newName = newProjectView.ProjectName;
            // Works out the new project folder. Example: position "D:\Proj\Old", old name "Old",
            // new name "New": UpdatePosition gives "D:\Proj\New", GetDirectoryName gives
            // "D:\Proj", and adding the new name gives "D:\Proj\New". If the name is unchanged,
            // "D:\Proj\Old" comes back as "D:\Proj\Old".
            string position = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(UpdatePosition(newProjectView.ProjectPosition, newProjectView.ProjectName, oldName)), newName);
            string newProjectFullPath = System.IO.Path.Combine(position, newProjectView.ProjectName + ".sproj");
            // Another project file already at the target path blocks the rename; landing on the
            // record's own current path is allowed, so description-only edits go through.
            if (File.Exists(newProjectFullPath) && newProjectFullPath != projectFullPath)
            {
                ScadaWorkbenchManager.ShowMessage("已经存在工程文件:" + newProjectFullPath, "错误");
                return;
            }

            // Renaming is refused while any process named MELLARIARun exists and the current project
            // path equals the edited one.
            if (Process.GetProcessesByName("MELLARIARun").Length != 0 && (ServerHostManager.GetCurrentProject() == projectFullPath))
            {
                ScadaWorkbenchManager.ShowMessage("当前工程正在运行，不能修改", "错误");
                return;
            }

            // The list does the actual rename, with both the original and the new folder and name.
            ProjectRecordList.ChangeProjectRecord(projectFullPath, oldName, newName, newProjectView.ProjectDescription, newProjectView.ProjectPosition, position);
        }

        /// <summary>
        /// Replaces the last backslash-separated segment of position with newStr. Example:
        /// "C:\a\Old" with "New" becomes "C:\a\New"; with a trailing backslash, "C:\a\" becomes
        /// "C:\a\New" because the empty last segment is replaced. Equal names return position as
        /// is; after that, an empty position or new name gives an empty string.
        /// </summary>
        private string UpdatePosition(string position, string newStr, string oldStr
            )
        {
            if (newStr == oldStr)
            {
                return position;
            }

            if (string.IsNullOrEmpty(position) || string.IsNullOrEmpty(newStr))
            {
                return string.Empty;
            }

            string[] split = position.Split('\\');
            // Only the last index is ever changed; earlier segments go back into the result
            // untouched.
            for (int i = 0; i < split.Length; i++)
            {
                if (i == split.Length - 1)
                {
                    split[i] = newStr;
                }
            }
            position = string.Join("\\", split);
            return position;
        }

        /// <summary>
        /// 工程记录列表双击打开工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-click opening is turned off in the SMOM environment, where modules are
            // reached through the context menu instead.
            if(ScadaWorkbenchManager.IsSMOMEnvironment())
            {
                return;
            }
            OpenProject();
        }

        private void OpenProject()
        {
            // With no selection, the cursor is reset and nothing opens.
            ProjectRecord selectItem = MyDataGrid.SelectedItem as ProjectRecord;
            if (selectItem == null)
            {
                this.Cursor = Cursors.Arrow;
                return;
            }
            // Opening runs on a background task. ContinueWith runs after the task ends whether or
            // not it failed, so the modify time is updated and the cursor restored even when
            // opening threw.
            Task.Factory.StartNew(() => { ProjectRecordList.OpenProject(selectItem.ProjectPath); }).ContinueWith(t =>
                this.Dispatcher.Invoke(() =>
                {
                    AlterModifyTime();
                    this.Cursor = Cursors.Arrow;
                }));
        }

        /// <summary>
        /// 删除工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteDeleteProjectRecord(object sender, ExecutedRoutedEventArgs e)
        {
            var project = ServerHostManager.GetServerHost().Project;
            ProjectRecord selectRecord = MyDataGrid.SelectedItem as ProjectRecord;

            // Deleting the open project is refused, compared by exact path.
            if (project != null && project.ProjectFullPath == selectRecord.ProjectPath)
            {
                ScadaWorkbenchManager.ShowMessage("当前文件正在打开，无法删除!", "提示");
                return;
            }
            if (selectRecord == null)
            {
                return;
            }

            // The dialog's DeleteOnlyList and DeleteWithFiles choices are read after it closes and
            // passed straight to the list, which decides whether only the record or also the files
            // are removed.
            DeleteProjectList deleteProjectList = new DeleteProjectList();
            ScadaWorkbenchManager.ShowWindow(deleteProjectList.CreateWindowSetting("删除工程"));
            ProjectRecordList.DeleteProjectRecordFiles(selectRecord.ProjectPath, deleteProjectList.DeleteOnlyList, deleteProjectList.DeleteWithFiles);
        }

        /// <summary>
        /// 新建工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteCreateProjectRecord(object sender, ExecutedRoutedEventArgs e)
        {

            // Example: position "D:\Proj" and name "Demo" give folder "D:\Proj\Demo" and project
            // file "D:\Proj\Demo\Demo.sproj".
            CreateProjectView newProjectView = new CreateProjectView();
            ScadaWorkbenchManager.ShowWindow(newProjectView.CreateWindowSetting("新建工程"));
            if (newProjectView.ResultString != ResultString.CONFIRM)
            {
                return;
            }

            var path = System.IO.Path.Combine(newProjectView.ProjectPosition, newProjectView.ProjectName);
            var fullName = System.IO.Path.Combine(path, newProjectView.ProjectName + ".sproj");

            ProjectRecordList.CreateProjectRecord(path, fullName, newProjectView.ProjectDescription);
        }


        /// <summary>
        /// 清空不可用工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteClearProjectRecord(object sender, ExecutedRoutedEventArgs e)
        {
            // Leaves the choice of which records count as not valid to the list.
            ProjectRecordList.ClearNotValidProject();
        }

        /// <summary>
        /// 设为当前工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteSetActiveProjectRecord(object sender, ExecutedRoutedEventArgs e)
        {
            // Selecting the active record again turns it off: the server host's default project is
            // reset and the flag is cleared. Any other record is made active through the list.
            if (MyDataGrid.SelectedItem is ProjectRecord selectRecord)
            {
                if (selectRecord.IsVisibility)
                {
                    ServerHostManager.SetDefaultProject("");
                    selectRecord.IsVisibility = false;
                }
                else
                {
                    ProjectRecordList.SetActiveProject(selectRecord);
                }
            }
        }

        /// <summary>
        /// 备份工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteBackUpProjectRecord(object sender, ExecutedRoutedEventArgs e)
        {
            var selectRecord = MyDataGrid.SelectedItem as ProjectRecord;
            // Takes the project folder and its parent. Example: "D:\Proj\Demo\Demo.sproj" gives
            // prePath "D:\Proj\Demo" and path "D:\Proj", which becomes the save dialog's start
            // folder.
            string prePath = selectRecord.ProjectPath.Substring(0, selectRecord.ProjectPath.LastIndexOf("\\"));
            string path = prePath.Substring(0, prePath.LastIndexOf("\\"));
            if (selectRecord == null)
            {
                return;
            }
            if (!System.IO.File.Exists(selectRecord.ProjectPath))
            {
                return;
            }
            if (System.IO.File.Exists(selectRecord.ProjectPath))
            {

                // The package can be saved as .sppkg or .zip; the default file name is the
                // record's name.
                SaveFileDialog sfdImportFile = new SaveFileDialog
                {
                    Filter = "Zalvirio drive Package (*.sppkg)|*.sppkg|Zalvirio drive Package(*.zip)|*.zip ",
                    Title = "选择文件"
                };
                // 设置此保存对话框的初始目录

                sfdImportFile.InitialDirectory = path;
                sfdImportFile.FileName = selectRecord.Name;   // 默认文件名
                sfdImportFile.FilterIndex = 1;       // 默认下标
                sfdImportFile.ValidateNames = false;   // 保存时不验证文件名是否有效
                sfdImportFile.CheckFileExists = false;   // 保存时不验证文件是否已经存在
                sfdImportFile.CheckPathExists = true;  // 验证路径是否存在

                if (sfdImportFile.ShowDialog() == true)
                {
                    string strFilePath = sfdImportFile.FileName;

                    // Lists the chosen folder and looks for an entry equal to the chosen file. If
                    // one exists, the user is asked before overwriting, and saying no ends the
                    // backup.
                    string[] strpaths = System.IO.Directory.GetFileSystemEntries(strFilePath.Substring(0, strFilePath.LastIndexOf("\\")));
                    foreach (string strPath in strpaths)
                    {
                        if (strPath == strFilePath)
                        {
                            if (ScadaWorkbenchManager.AskQuestion(String.Format("这个路径下已经存在相同名称的文件，是否覆盖到{0}", strFilePath), "提示"))
                            {
                                break;
                            }
                            else
                                return;
                        }
                    }


                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(strFilePath));
                    // Compresses the whole project folder into the chosen file. The filter
                    // callback returns true only for the project's Runtime subfolder, matched by
                    // exact path.
                    ZALVIRIO.SCADA.Helper.ZipHelper.ZipHelper.Compress(prePath, strFilePath, true, true, fullPath =>
                    {
                        string runtimeDir = System.IO.Path.Combine(prePath, "Runtime");
                        return fullPath == runtimeDir;
                    });
                }
            }
        }

        private void ExecuteInstallation(object sender, ExecutedRoutedEventArgs e)
        {
            var selectRecord = MyDataGrid.SelectedItem as ProjectRecord;
            string path = selectRecord.ProjectPath;
        }


        /// <summary>
        /// 打开工程文件＋目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteOpenProjectDirectory(object sender, ExecutedRoutedEventArgs e)
        {
            // Paths that are not rooted are resolved against the entry program's folder. Example:
            // "Projects\Demo\Demo.sproj" becomes "<program folder>\Projects\Demo\Demo.sproj", and
            // Explorer opens on its parent folder. The quotes keep paths with spaces together as
            // one argument.
            if (MyDataGrid.SelectedItem is ProjectRecord selectRecord)
            {
                string filePath = selectRecord.ProjectPath;
                if (!System.IO.Path.IsPathRooted(selectRecord.ProjectPath))
                {
                    filePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), selectRecord.ProjectPath);
                }

                Process.Start("explorer.exe", "\"" + System.IO.Path.GetDirectoryName(filePath) + "\"");
            }
        }

        /// <summary>
        /// 还原工程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ExecuteRecoveryProjectRecord(object sender, ExecutedRoutedEventArgs e)
        {
            // Several files can be ticked, but only FileName, the first selection, is restored.
            OpenFileDialog sfdImportFile = new OpenFileDialog
            {
                Filter = @"Drive Package Files (*.sppkg)|*.sppkg|All Files (*.*)|*.*",
                Title = "选择文件"
            };
            sfdImportFile.FileName = sfdImportFile.FileName;   // 默认文件名
            sfdImportFile.FilterIndex = 1;       // 默认下标
            sfdImportFile.ValidateNames = false;   // 不验证文件名是否有效
            sfdImportFile.CheckFileExists = false;   // 不验证文件是否已经存在
            sfdImportFile.CheckPathExists = true;  // 验证路径是否存在
            sfdImportFile.Multiselect = true;

            if (sfdImportFile.ShowDialog() == false)
            {
                return;
            }

            string ls = sfdImportFile.FileName;
            string targetFile = "";

            //选择保存文件夹
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.Description = @"请选择要还原的文件路径";
            folderBrowserDialog.ShowNewFolderButton = true;
            if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            targetFile = folderBrowserDialog.SelectedPath;
            // The target folder's entries are listed before extracting so that the count
            // afterwards shows whether extraction added a new entry.
            var existingEntries = Directory.GetFileSystemEntries(targetFile);

            // Decompress reports the extracted project file through file; a false result ends the
            // restore with no record changes.
            if (!ZipHelper.Decompress(ls, targetFile, out var file))
            {
                return;
            }

            //删掉runtime文件
            string runPath = $@"{System.IO.Path.GetDirectoryName(file)}\Runtime";
            if (Directory.Exists(runPath))
            {
                foreach (String file1 in System.IO.Directory.GetFileSystemEntries(runPath))
                {
                    if (File.Exists(file1))
                    {
                        File.Delete(file1);
                    }
                }

                Directory.Delete(runPath, true);
            }

            // A higher entry count means the package made a new folder, so the project is added as
            // a new record. Example: 3 entries before and 4 after leads to AddProjectRecord. With
            // the same count, an existing folder was overwritten.
            if (Directory.GetFileSystemEntries(targetFile).Length > existingEntries.Length)
            {
                ProjectRecordList.AddProjectRecord(file);
                if (MyDataGrid.Items.Count > 0)
                {
                    MyDataGrid.SelectedItem = MyDataGrid.Items[MyDataGrid.Items.Count - 1];
                }
            }
            else
            {
                // If the list has no record for the file, it is added and selected; if it has one,
                // that record is removed with list-only deletion (files kept) and added again.
                if (!ProjectRecordList.JudegtFileExist(file))
                {
                    ProjectRecordList.AddProjectRecord(file);
                    if (MyDataGrid.Items.Count > 0)
                    {
                        MyDataGrid.SelectedItem = MyDataGrid.Items[MyDataGrid.Items.Count - 1];
                    }
                }
                else
                {
                    ProjectRecordList.DeleteProjectRecordFiles(file, true, false);
                    ProjectRecordList.AddProjectRecord(file);
                }
            }
        }

        #endregion
        /// <summary>
        /// 刷新DataGrid选中项
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        public void RefreshSelectedIndex(object source, EventArgs e)
        {
            // Called when the list raises RefreshSelectedIndex; nothing happens while the list has
            // no current ProjectRecordItem.
            if (ProjectRecordList.ProjectRecordItem == null)
            {
                return;
            }

            MyDataGrid.Focus();
            // Clearing the selection first means assigning the item is always a change, so
            // selection handlers run even if that item was already selected.
            MyDataGrid.SelectedIndex = -1;
            MyDataGrid.SelectedItem = ProjectRecordList.ProjectRecordItem;
        }

        #region Dispose
        /// <summary>
        /// Undoes the constructor's wiring: event handler, DataContext and ViewManager registration
        /// under Id.
        /// </summary>
        public void Dispose()
        {
            if (ProjectRecordList != null)
            {
                ProjectRecordList.RefreshSelectedIndex -= RefreshSelectedIndex;
            }
            this.DataContext = null;
            ViewManager.UnRegisterUI(this.Id);
        }

        public void Save()
        {
        }

        /// <summary>
        /// 释放资源.
        /// </summary>
        public void Close()
        {
            // Closing the module is the same as disposing it.
            Dispose();
        }

        private void StartPage_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
        #endregion

        private void CopyFullPathMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var projectRecord = MyDataGrid.SelectedItem as ProjectRecord;
                if (projectRecord != null)
                {
                    // A null path is copied as an empty quoted string. The quotes keep paths with
                    // spaces whole when pasted, and clipboard errors are shown, not thrown.
                    string fullPath = projectRecord.ProjectPath ?? string.Empty;
                    fullPath = "\"" + fullPath + "\"";
                    Clipboard.SetText(fullPath);
                }
            }
            catch (Exception ex)
            {

                ScadaWorkbenchManager.ShowException(ex, null);
            }
        }
        /// <summary>
        /// 点击时使DataGrid获得焦点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking anywhere on the surrounding grid moves keyboard focus to MyDataGrid.
            MyDataGrid.Focus();
        }

        private void DataGrid_OnSorting(object sender, DataGridSortingEventArgs e)
        {
        }


        /// <summary>
        /// Unlike OpenProject, this opens the project in the caller's thread. A null or missing
        /// file is ignored without a message. The record returned by AddProjectRecord is selected
        /// when there is one, and any error is shown in a message box after the cursor is reset.
        /// </summary>
        public void Add_OpenProject(string projectPath)
        {
            if ((projectPath == null) || (!System.IO.File.Exists(projectPath)))
            {
                return;
            }

            try
            {
                var projectRecord = ProjectRecordList.AddProjectRecord(projectPath);
                if (projectRecord != null)
                {
                    MyDataGrid.SelectedItem = projectRecord;
                }
                ProjectRecordList.OpenProject(projectPath);

                AlterModifyTime();
                Cursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                Cursor = Cursors.Arrow;
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Builds the record's time text. Only seconds get a leading zero; month, day, hour and
        /// minute don't. Example: 9 hours, 5 minutes, 4 seconds gives "9:5:04", after the year,
        /// month and day each followed by its Chinese unit character.
        /// </summary>
        private string ChangeDateTimeToString(DateTime data)
        {
            string s1 = "";
            string s2 = "";
            if (data.Second < 10)
            {
                string aa = ("0" + data.Second.ToString());
                string aa1 = aa.ToString();
                bool b = aa.Contains(".");
                if (b)
                {
                    s2 = aa1.Split('.')[0];
                }
                else
                {
                    s2 = aa;
                }
            }
            else
            {
                s2 = data.Second.ToString();
            }
            s1 = data.Year.ToString() + "年" + data.Month.ToString() + "月" + data.Day.ToString() + "日 "
                        + data.Hour.ToString() + ":" + data.Minute.ToString() + ":" + s2;
            return s1;
        }

        /// <summary>
        /// Maps three internal module names to the labels shown in the module submenu; any other
        /// name is shown as it is. TempMenuItem_Click maps back by comparing these labels, so two
        /// modules with the same label would clash.
        /// </summary>
        private string GetDisplayName(string name)
        {
            switch (name)
            {
                case "IOLink":
                    return "设备通讯";
                case "TagServer":
                    return "变量词典";
                case "DataService":
                    return "互联互通";
                default:
                    return name;
            }
        }

        private void TempMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                ProjectRecord ps = MyDataGrid.SelectedItem as ProjectRecord;
                string header = Convert.ToString(menuItem.Header);
                // Finds the module whose label matches the clicked header; the first match wins.
                var item = _currentModuleInfos.First(m => GetDisplayName(m.Name) == header);

                // An existing view of this module type for the same project is just brought
                // forward; one for another project is closed first.
                if (ScadaWorkbenchManager.HasView(item.DevType))
                {
                    var view = ScadaWorkbenchManager.GetViewProjectRecord(item.DevType);
                    if (view?.ProjectPath == ps.ProjectPath)
                    {
                        ScadaWorkbenchManager.ShowView(item.DevType);
                        return;
                    }

                    ScadaWorkbenchManager.Close(item.DevType, false);
                }

                // If the view is still there after Close, no second instance is created.
                if (ScadaWorkbenchManager.HasView(item.DevType))
                {
                    return;
                }
                // The module's view is created by reflection from its DevType, with the project
                // path as the only constructor argument.
                UIElement aa = CreateInstanceHelper.CreateInstance<UIElement>(item.DevType, new object[] { ps.ProjectPath });

                ScadaWorkbenchManager.ShowView((aa as UserControl)?.Name, item.DevType, aa as FrameworkElement, null, false, null, null, ps);
            }
        }

        /// <summary>
        /// Runs only in the SMOM environment: each selection change removes the menu's first item
        /// and fills a module submenu ("模块") at the top.
        /// </summary>
        private void MyDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(ScadaWorkbenchManager.IsSMOMEnvironment())
            {
                var contextMenu = MyDataGrid.ContextMenu;
                contextMenu.Items.RemoveAt(0);
                MenuItem menuItem = null;
                if (contextMenu.Items[0] is MenuItem topMenu && Convert.ToString(topMenu.Header) == "模块")
                {
                    menuItem = contextMenu.Items[0] as MenuItem;
                    menuItem.Items.Clear();
                }
                else
                {
                    menuItem = new MenuItem() { Header = "模块" };
                    contextMenu.Items.Insert(0, menuItem);
                    menuItem.IsSubmenuOpen = true;
                }

                ProjectRecord ps = MyDataGrid.SelectedItem as ProjectRecord;
                if (ps != null)
                {
                    // The module list comes from the selected project's installation info; null
                    // leaves the submenu empty.
                    _currentModuleInfos = Installation.GetProjectModulesInfo(ps.ProjectPath);
                    if(_currentModuleInfos == null)
                    {
                        return;
                    }
                    foreach (var item in _currentModuleInfos)
                    {
                        // Each module gets an entry labelled through GetDisplayName, all wired to
                        // TempMenuItem_Click.
                        var ss = new MenuItem() { Header = GetDisplayName(item.Name) };
                        ss.Click += TempMenuItem_Click;
                        menuItem.Items.Add(ss);
                    }
                }
            }
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                // Passing "F5" as sender makes ExecuteRunProject run the project already open, if
                // any; the null event args are handled with null checks there.
                ExecuteRunProject("F5", null);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Edit Module is always enabled here; the handler itself checks the selection and the open
        /// project.
        /// </summary>
        private void CanExecuteEditModule(object sender, CanExecuteRoutedEventArgs e)
        {
            bool execute = true;
            e.CanExecute = execute;
        }

        /// <summary>
        /// Pairs a registered menu header with its command, one per RegisterMenuItem call.
        /// </summary>
        private class CustomMenuItems
        {
            public string Header { get; set; }

            public DelegateCommand Action { get; set; }
        }
    }


}
