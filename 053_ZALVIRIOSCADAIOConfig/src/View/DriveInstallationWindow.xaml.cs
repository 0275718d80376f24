/*
 * Content of the driver installation window. The user opens a package file, which the view model
 * unpacks into a file list. The user then ticks files, singly or all at once, and installs the
 * ticked .dll and .dcfg files through the view model. CreateWindowSetting gives the window's
 * title, size and position, and Cancel asks for confirmation before closing the hosting window.
 */
using Microsoft.Win32;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore.Config;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// DriveInstallationWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DriveInstallationWindow : UserControl
    {
        public List<IODriveInfo> IODriveInfos;
        public DriveInstallationWindow()
        {
            InitializeComponent();
            this.DataContext = _viewModel;
        }
        /// <summary>
        /// The field initializer runs before the constructor body, so the view model already exists
        /// when it is assigned as the DataContext.
        /// </summary>
        DriverInstallationViewModel _viewModel = new DriverInstallationViewModel();

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Confirming the question closes the installation window; otherwise it stays open.
            if (ScadaWorkbenchManager.AskQuestion("确定退出安装？", "提示"))
            {
                Window.GetWindow(this).Close();
            }
        }

        /// <summary>
        /// The select-all checkbox's checked and unchecked states map to selecting or clearing
        /// every file in the view model.
        /// </summary>
        private void SelectedAll_Checked(object sender, RoutedEventArgs e)
        {
            _viewModel.SelectFilesAll();
        }

        private void SelectedAll_Unchecked(object sender, RoutedEventArgs e)
        {
            _viewModel.UnSelectFilesAll();
        }

        /// <summary>
        /// Rows for .dcfg files get an AliceBlue background so they stand out. The extension comes
        /// from FilePath joined with FileName, so drv.dcfg gives .dcfg. The comparison is
        /// case-sensitive, so a .DCFG file is not highlighted.
        /// </summary>
        private void datagrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            ViewModel.FileInfo model = e.Row.Item as ViewModel.FileInfo;
            if(model!=null)
            {
                if (System.IO.Path.GetExtension(model.FilePath + "\\" + model.FileName) == ".dcfg")
                {
                    e.Row.Background = new SolidColorBrush(Colors.AliceBlue);
                }
            }
        }

        private void btn_open_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // The first filter offers the package file types, and the second offers all files.
            openFileDialog.Filter = "Drive Package Files (*.dll,*.txt,*.exe,*.doc,*.sdpkg,*.config,*.htc,*.XML)|*.dll;*.htc;*.XML;*.txt;*.config;*.exe;*.doc;*.sdpkg|All Files (*.*)|*.*";
            openFileDialog.Title = "选择文件";
            try
            {
                if (openFileDialog.ShowDialog() == true)
                {
                    _viewModel.DecompresFile(openFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                // Errors from the dialog or from unpacking are logged. The user is then asked to
                // close any other program that is using the file.
                Logger.Exception(ex);
                ScadaWorkbenchManager.ShowException(ex, "无法访问此文件，请确认是否有其他应用程序在使用该文件。如有，请先关闭其他程序的对该文件的使用！");
            }
        }

        /// <summary>
        /// Splits the ticked files by extension into a .dcfg list and a .dll list and passes both
        /// to the view model. Entries whose IsCheck is not true are skipped, and ticked files with
        /// any other extension are left out.
        /// </summary>
        private void btn_Installation_Click(object sender, RoutedEventArgs e)
        {
            List<ViewModel.FileInfo> dcfgList = new List<ViewModel.FileInfo>();
            List<ViewModel.FileInfo> dllList = new List<ViewModel.FileInfo>();

            foreach (ViewModel.FileInfo model in _viewModel.FileInfos)
            {
                if(model.IsCheck==true&&System.IO.Path.GetExtension(model.FilePath+"\\"+model.FileName) == ".dll")
                {
                    dllList.Add(model);
                }
                if(model.IsCheck==true&& System.IO.Path.GetExtension(model.FilePath + "\\" + model.FileName) == ".dcfg")
                {
                    dcfgList.Add(model);
                }
            }
            _viewModel.DriverInstallation(dcfgList, dllList);
        }

        public MellariaWindowSetting CreateWindowSetting()
        {
            // The window is 600 wide by 400 high and opens centred on the screen.
            MellariaWindowSetting windowSetting = new MellariaWindowSetting
            {
                Title = "安装驱动程序",
                Height = 400,
                Width = 600,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen,
            };
            return windowSetting;
        }
    }
}
