/*
 * Supplies the project download choices. At construction it records the folder of the server
 * host's current project and of the default project in ProjectAndPath. It also fills
 * ProjectCollection with the folder of every recorded project that has a path. A folder is found
 * by dropping the last backslash-separated segment of the project path. ButtonEnable and
 * EnableCombox are switched by the view to enable the folder button and the list box.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Common.Log;
using System.ComponentModel.DataAnnotations;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICore.Project.Model;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// 工程下载
    /// </summary>
    public class DownLoadInfosViewModel : BaseViewModel
    {
        private string _filePath;

        public string FilePath
        {
            get { return _filePath; }
            set { if (_filePath != value) { _filePath = value; OnPropertyChanged("FilePath"); } }
        }

        private ObservableCollection<ProInfo> _projectCollection;

        public ObservableCollection<ProInfo> ProjectCollection
        {
            get { return _projectCollection; }
            set { if (_projectCollection != value) { _projectCollection = value; OnPropertyChanged("ProjectCollection"); } }
        }

        private bool _buttonEnable;
        /// <summary>
        /// 控制选择文件按钮状态
        /// </summary>
        public bool ButtonEnable
        {
            get { return _buttonEnable; }
            set { if (_buttonEnable != value) { _buttonEnable = value; OnPropertyChanged("ButtonEnable"); } }
        }
        private bool _enableCombox;
        /// <summary>
        /// 控制下拉框状态
        /// </summary>
        public bool EnableCombox
        {
            get { return _enableCombox; }
            set { if (_enableCombox != value) { _enableCombox = value; OnPropertyChanged("EnableCombox"); } }
        }

        public Dictionary<string, string> ProjectAndPath = new Dictionary<string, string>();//用于判断项目是否存在（在没有当前项目时选中默认工程）
        public DownLoadInfosViewModel()
        {
            // Always null at this point in a new instance, so the empty collection is created here
            // before LoadProjectList adds to it.
            if (ProjectCollection == null)
            {
                ProjectCollection = new ObservableCollection<ProInfo>();
            }
            //拿取默认工程及当前工程
            var str = string.Empty;
            var defaultPath = string.Empty;
            // Null when the server host has no open project, leaving the current-project folder
            // empty.
            var projectPath = ServerHostManager.GetServerHost().Project?.ProjectFullPath;
            var defalutProjectPath = ServerHostManager.GetDefaultProject();

            if (!string.IsNullOrEmpty(projectPath))
            {
                // Drops the last segment: "D:\Proj\A\A.sproj" becomes "D:\Proj\A". A path with no
                // backslash gives an empty string.
                string[] paths = projectPath.Split(new char[] { '\\' });
                str = string.Join("\\", paths, 0, paths.Length - 1);
            }
            if (!string.IsNullOrEmpty(defalutProjectPath))
            {
                string[] paths = defalutProjectPath.Split(new char[] { '\\' });
                defaultPath = string.Join("\\", paths, 0, paths.Length - 1);
            }

            // Both keys are always added, with an empty string when that project is missing, which
            // the view uses to disable the matching option.
            ProjectAndPath.Add("当前工程", str);
            ProjectAndPath.Add("默认工程", defaultPath);

            LoadProjectList();
        }

        private void LoadProjectList()
        {
            
            UICore.Project.Model.ProjectRecordList projectInfoList = ZALVIRIO.SCADA.UICore.Project.Model.ProjectRecordList.CurrentProjectRecordList;

            // With no project record list, the collection stays empty and the view disables the
            // list option.
            if (projectInfoList != null)
            {
                foreach (SCADA.UICore.Project.Model.ProjectRecord proInfo in projectInfoList.ProjectRecords)
                {
                    // Records without a path are skipped rather than listed with an empty folder.
                    if (!string.IsNullOrEmpty(proInfo.ProjectPath))
                    {
                        string[] paths = proInfo.ProjectPath.Split(new char[] { '\\' });
                        // Same last-segment trim as in the constructor, so list entries hold
                        // project folders.
                        string str = string.Join("\\", paths, 0, paths.Length - 1);
                        //添加工程名
                        ProjectCollection.Add(new ProInfo() { Name = proInfo.Name, FilePath = str });
                    }
                }
            }
        }
        public override void LoadModel()
        {
        }

        public override void SaveModel()
        {

        }
    }

}
