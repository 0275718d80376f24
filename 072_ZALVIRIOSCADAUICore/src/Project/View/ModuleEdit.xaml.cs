/*
 * Window content for editing which modules the project at the given path uses. The view model
 * loads the system and project module collections. The move command installs each checked system
 * module into the project through InstallationHelper.Installation.AddProModule, and the delete
 * command removes each checked project module through DelecteProjectModules. After either command,
 * the view model is re-sorted, the private name lists are rebuilt from its collections, and the
 * outcome is reported in a message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Helper;
using InstallationHelper = ZALVIRIO.SCADA.Helper.InstallationHelper;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Project.Model;
using ZALVIRIO.SCADA.UICore.Workbench;


namespace ZALVIRIO.SCADA.UICore.Project.View
{
    /// <summary>
    /// 模组管理
    /// </summary>
    public partial class ModuleEdit
    {
        /// <summary>
        /// 移动模组命令
        /// </summary>
        public static RoutedUICommand MoveSysModuleCommand = new RoutedUICommand();

        /// <summary>
        /// 删除命令
        /// </summary>
        public static RoutedUICommand DeleteCommand=new RoutedUICommand();

        /// <summary>
        /// 视图模型
        /// </summary>
        public ModuleManageViewModel ViewModule { get; set; }

        /// <summary>
        /// 系统模组名称集合
        /// </summary>
        private List<string> _sysModuleName=new List<string>();

        /// <summary>
        /// 工程模组集合
        /// </summary>
        private List<string> _proModuleName=new List<string>();

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="path">项目编辑路径</param>
        public ModuleEdit(string path)
        {
            InitializeComponent();
            // The view model is loaded before it becomes the DataContext and before Init reads its
            // collections, so the name lists start from the loaded modules.
            ViewModule = new ModuleManageViewModel(path);
                      
   
            ViewModule.LoadModel();
            DataContext = ViewModule;
            Init();
        }
             
        /// <summary>
        /// 窗体设置
        /// </summary>
        /// <returns>窗体设置</returns>
        public MellariaWindowSetting CreateWindowSetting()
        {
            return new MellariaWindowSetting()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Title = "模组编辑",
                Height = 500,
                Width = 450,
                Content = this
            };
 
        }
        /// <summary>
        /// 添加模组,将视图的模组集合信息保存在文件里面
        /// </summary>
        /// <param name="sender">无</param>
        /// <param name="e"></param>
        private void ExecuteMoveSysModule(Object sender, ExecutedRoutedEventArgs e)
        {
           
            var failList = new List<ModuleInformation>();
            var successList=new  List<ModuleInformation>();
            
            foreach (var info in ViewModule.SysModuleCollection.ToList())
            {


                if (info.Checked)
                {
                    // _proModuleName is the snapshot from the last Init or RefreshNameList. A
                    // module already in it is only unchecked, and it counts neither as a success
                    // nor as a failure.
                    if (_proModuleName.Contains(info.Name))
                    {
                        info.Checked = false;
                        continue;
                    }
                     
                    // The insertion key is the module's relative index plus one, so a relative
                    // index of 2 gives key 3. The key is passed with the module name as a
                    // one-entry dictionary.
                    var index = ViewModule.GetRelativeIndex(info.Name) + 1;
                    
                    if (InstallationHelper.Installation.AddProModule(ViewModule.ProjectPath, new Dictionary<int, string>
                    {
                        {
                            index, info.Name
                        }
                    }))
                    {

                        // Only successful installs are added to ProModuleNames and unchecked;
                        // failed modules stay checked.
                        ViewModule.ProModuleNames.Add(info.Name);
                        info.Checked = false;
                        successList.Add(info);
                    }
                    else
                    {
                        failList.Add(info);
                    }

                }
               
            }

            // Re-sorting runs before RefreshNameList so that the name lists are taken from the
            // updated collections.
            ViewModule.ReSort();

            RefreshNameList();   //刷新模组名称集合

            // Success is reported only when nothing failed and at least one module installed.
            // Names are joined with trailing spaces, so A and B give "A B ". With any failure,
            // only the failed names are shown, and with nothing checked no message appears.
            if (failList.Count==0 && successList.Count!=0)  //全部选中模组安装成功
            {
                string str= string.Empty;
                foreach (var moduleInformation in successList) 
                {
                    str += moduleInformation.Name +" ";
                }
                ScadaWorkbenchManager.ShowMessage("成功安装模组:"+str);
                return;
            }
       
            if (failList.Count!=0)//存在模组安装失败
            {

                string str = string.Empty;
                foreach (var moduleInformation in failList)
                {
                    str += moduleInformation.Name + " ";
                }
                ScadaWorkbenchManager.ShowMessage("安装失败模组:"+str);
               
            }
        }

        /// <summary>
        /// Besides answering CanExecute, this enables or disables SysModuleGroup to match whether
        /// any system modules exist.
        /// </summary>
        private void MoveSysModule(object sender, CanExecuteRoutedEventArgs e)
        {
            SysModuleGroup.IsEnabled = ViewModule?.SysModuleCollection.Count != 0;
            e.CanExecute = ViewModule?.SysModuleCollection.Count != 0;
        }

        /// <summary>
        ///可以执行删除命令
        /// </summary>
        /// <param name="sender">无</param>
        /// <param name="e">无</param>
        private void CanMoveDeleteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ViewModule?.ProModuleCollection.Count != 0;
        }
 
        /// <summary>
        /// 执行移除工程模块命令
        /// </summary>
        /// <param name="sender">无</param>
        /// <param name="e">无</param>
        private void ExecuteDelete(Object sender, ExecutedRoutedEventArgs e)
        {
           
            // A failure flag and a list of removed modules are collected. The message appears only
            // if at least one module was removed, and then says whether any other removal failed,
            // so a run where every removal fails shows nothing.
            var failed = false;

            var temp = ViewModule.ProModuleCollection.ToList();

            var collection = new ObservableCollection<ModuleInformation>();
            foreach (var info in temp)
            {
                if (!info.Checked)
                {
                    continue;
                }
                if (InstallationHelper.Installation.DelecteProjectModules(ViewModule.ProjectPath, info.Name))
                {
                    ViewModule.ProModuleNames.Remove(info.Name);
                    collection.Add(info);
                    info.Checked = false;
                }
                else
                {
                    failed = true;
                }                           
         
            }
            ViewModule.ReSort();
            RefreshNameList();           //刷新模组名称集合

            if (collection.Count != 0)
            {
                ScadaWorkbenchManager.ShowMessage(failed ? "有模组未能删除,请重新检查!" : "成功删除所选模组!");

            }
        }

        /// <summary>
        /// 刷新名字集合
        /// </summary>
        private void RefreshNameList()
        {
            // Rebuilds both private name lists from the current collections; the move command
            // reads _proModuleName to skip modules the project already has.
            _proModuleName = ViewModule.ProModuleCollection.Select(m => m.Name).ToList();
            _sysModuleName = ViewModule.SysModuleCollection.Select(m => m.Name).ToList();
            
        }


        /// <summary>
        /// 初始化系统模组和工程模组
        /// </summary>
        private void Init()
        {
            _sysModuleName = ViewModule?.SysModuleCollection.Select(m => m.Name).ToList();
            _proModuleName = ViewModule?.ProModuleCollection.Select(m => m.Name).ToList();
        }

     
    }
}
