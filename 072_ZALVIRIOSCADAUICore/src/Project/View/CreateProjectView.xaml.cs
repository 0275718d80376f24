/*
 * Dialog content for entering a new project's name, parent folder and description, or for showing
 * an existing project's record with its folder fixed. Confirming checks the folder and the name,
 * and creates the folder if it is missing. It then fills ProjectName, ProjectPosition and
 * ProjectDescription from the text boxes, sets ResultString to yes and closes the hosting window.
 * The closed handler sets Cancel and clears DataContext.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.SystemConfiguration;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Project.Model;

namespace ZALVIRIO.SCADA.UICore.Project.View
{
    /// <summary>
    /// 创建工程窗口
    /// </summary>
    public partial class CreateProjectView : IDisposable
    {
        //默认父文件夹
        public static string DefaultPosition = SystemConfigService.GetInstance().SystemConfig.ProjectConfig.ProjectDirPath;

    
        //默认文件夹名称
        public static string BaseName = "NewMELLARIAProject";

        //工程窗口查询工程结果判定 
        public Workbench.ResultString ResultString;

        /// <summary>
        /// ctro
        /// </summary>
        public CreateProjectView()
        {
            InitializeComponent();
            PositionTextBox.Text=DefaultPosition;
            NameTextBox.Text=GenerateChildDefaultUniqueName();
        }

        /// <summary>
        /// 不用生成名称
        /// </summary>
        /// <param name="projectRecord"></param>
        public CreateProjectView(ProjectRecord projectRecord)
        {
            InitializeComponent();
            // Shows the parent folder of the stored project path; a path ending in Projects\Demo
            // gives the Projects folder. That folder is then locked and browsing is disabled,
            // which leaves only the name and description editable.
            PositionTextBox.Text = Path.GetDirectoryName(projectRecord.ProjectPath); ;
            PositionTextBox.IsReadOnly = true;
            DescriptionTextBox.Text = projectRecord.Description;
            NameTextBox.Text = projectRecord.Name;
            ChoosePathButton.IsEnabled = false;
        }

        /// <summary>
        /// 生成路径内不重复名称
        /// </summary>
        /// <returns></returns>
        private string GenerateChildDefaultUniqueName()
        {
            // Tries NewMELLARIAProject, then NewMELLARIAProject1, NewMELLARIAProject2 and so on. The loop ends
            // only when no directory of that name exists under DefaultPosition.
            string targetDirectory = BaseName;
            // digit stays one step ahead of the name being tested. If NewMELLARIAProject and
            // NewMELLARIAProject1 already exist, the first pass moves to NewMELLARIAProject1 and
            // digit becomes 2. The second pass moves to NewMELLARIAProject2, and the third pass
            // returns it.
            int digit = 1;
            while (true)
            {
                if (!Directory.Exists(Path.Combine(DefaultPosition,targetDirectory)))
                {
                    return targetDirectory;
                }
                targetDirectory = $"{BaseName}{digit}";
                ++digit;
            }
        }

        /// <summary>
        /// 打开文件夹选择窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChoosePath_OnClick(object sender, RoutedEventArgs e)
        {
            // The dialog opens at the current text, and the box changes only on OK, so cancelling
            // keeps the previous folder.
            var folderBrowserDialog = new FolderBrowserDialog
            {
                SelectedPath = PositionTextBox.Text
            };
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                PositionTextBox.Text = folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// 工程名称
        /// </summary>
        public string ProjectName { get; set; }
        /// <summary>
        /// 工程路径
        /// </summary>
        public string ProjectPosition { get; set; }

        /// <summary>
        /// 工程描述
        /// </summary>
        public string ProjectDescription { get; set; }

        /// <summary>
        /// 确认按钮相应事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ConfirmButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            ProjectName = NameTextBox.Text;

            ProjectPosition = PositionTextBox.Text;
            ProjectDescription = DescriptionTextBox.Text ?? "";
            // The folder is checked before the name. An empty path stops here, and a missing
            // folder is created at once, so it stays on disk even if the name check below then
            // rejects the input. Any exception from creating it is shown as text and the dialog
            // stays open.
            try
            {
                if (String.IsNullOrEmpty(ProjectPosition))
                {
                    Workbench.ScadaWorkbenchManager.ShowMessage("路径为空!","提示");
                    return;
                }
                if (!Directory.Exists(ProjectPosition))
                {
                    Directory.CreateDirectory(ProjectPosition);
                }
            }
            catch (Exception exception)
            {
                if (exception != null)
                {
                    Workbench.ScadaWorkbenchManager.ShowMessage(exception.ToString(), "提示");
                    return;
                }
            }
            // Only emptiness and NameValidationHelper.IsValidName are checked here; nothing tests
            // whether a folder of that name already exists under the position.
            if (String.IsNullOrEmpty(ProjectName))
            {
                Workbench.ScadaWorkbenchManager.ShowMessage("工程名不能为空，请重新输入", "提示");
                return;
            }
            if (!NameValidationHelper.IsValidName(ProjectName))
            {
                Workbench.ScadaWorkbenchManager.ShowMessage("工程名称非法，请重新输入", "提示");
                return;
            }
            // ResultString is set before the hosting window, found with Window.GetWindow, is
            // closed.
            ResultString = Workbench.ResultString.yes;
            System.Windows.Window.GetWindow(this).Close();

        }

        void CreateProjectView_OnClosed(object sender, EventArgs e)
        {
            ResultString = Workbench.ResultString.Cancel;
           Dispose();
        }

        /// <summary>
        /// 清空数据上下文
        /// </summary>
        public void Dispose()
        {
            DataContext = null;
        }
   
        /// <summary>
        /// 加载完成的处理程序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreateProjectView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Focuses and selects the prefilled name so that typing replaces it directly.
            NameTextBox.Focus();
            NameTextBox.SelectAll();
        }
 

        /// <summary>
        /// 窗体设置
        /// </summary>
        /// <param name="title">窗体标题</param>
        /// <returns>窗体设置</returns>
        public MellariaWindowSetting CreateWindowSetting(string title)
        {
            // Builds a fixed 380 by 266 window that cannot be resized, is centred on screen, stays
            // out of the taskbar and holds this control as its content.
            return new MellariaWindowSetting()
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                Height = 266,
                Width = 380,
                ShowInTaskbar = false,
                Title = title,
                Content = this  
            };


           

        }
    }
}
