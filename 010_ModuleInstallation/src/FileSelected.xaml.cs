/*
 * Dialog for picking .sdpkg packages and installing the checked entries as either modules or
 * drives, depending on the view model's Sign, which the caller sets before construction. The
 * window keeps only a reference to the shared ModuleViewModel and uses it as DataContext, so the
 * grid and the select-all handlers work on the same FileInfos collection. Browsing passes the
 * chosen file to DecompressFile. Installing validates the checked entries, moves them, installs
 * them and reloads the installed list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using ZALVIRIO.SCADA.IOCore.Config;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ModuleInstallation
{
    /// <summary>
    /// FileSelected.xaml 的交互逻辑
    /// </summary>
    public partial class FileSelected : Window
    {
        private ModuleViewModel _moduleViewModel;
        public FileSelected(ModuleViewModel moduleViewModel)
        {
            InitializeComponent();
            _moduleViewModel = moduleViewModel;
            DataContext = _moduleViewModel;
            // The two checks are independent, so a Sign value other than Drives or Modules leaves
            // the title and button text as declared in XAML.
            if (_moduleViewModel.Sign == ModuleViewModel.SignString.Drives)
            {
                Title = "驱动安装";
                Btn_Browse.Content = "添加驱动";
            }
            if (_moduleViewModel.Sign == ModuleViewModel.SignString.Modules)
            {
                Title = "模组安装";
                Btn_Browse.Content = "添加模组";
            }
            // Runs once per window, before the user can browse, so ClearTempFiles always precedes
            // the first DecompressFile of this dialog.
            _moduleViewModel.ClearTempFiles();
        }

        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "Modules Package Files(*.sdpkg)|*.sdpkg|All Files (*.*)|*.*",
                Title = "选择文件"
            };
            // Any exception from the dialog or from DecompressFile becomes one generic message and
            // its details are dropped. A cancelled dialog does nothing.
            try
            {
                if (openFileDialog.ShowDialog() == true)
                {
                    _moduleViewModel.DecompressFile(openFileDialog.FileName, _moduleViewModel.Sign);
                }
            }
            catch (Exception)
            {
                ScadaWorkbenchManager.ShowMessage("无法访问此文件，请确认是否有其他应用程序在使用该文件，或者文件格式是否正确！");
            }
        }

        /// <summary>
        /// Both branches follow the same sequence: collect checked rows, abort on the first checked
        /// row whose SignStr is set, call MoveFile, stop if it returns false, then install and
        /// reload. If no row is checked, an empty list goes through the same calls.
        /// </summary>
        private void Btn_Installation_Click(object sender, RoutedEventArgs e)
        {
            if (_moduleViewModel.Sign == ModuleViewModel.SignString.Modules)
            {
                var modulesCollection = new List<FileInfo>();
                foreach (var filesInfo in _moduleViewModel.FileInfos)
                {
                    if (filesInfo.IsCheck)
                    {
                        // Example: three checked rows where the second has SignStr set. The first
                        // is added, then the message shows and the handler returns, so nothing is
                        // moved or installed and the check marks stay as they were.
                        if (!string.IsNullOrEmpty(filesInfo.SignStr))
                        {
                            ScadaWorkbenchManager.ShowMessage("存在系统中已安装的模组");
                            return;
                        }
                        modulesCollection.Add(filesInfo);
                    }
                }

                // Installation runs only after MoveFile reports success. A false result also skips
                // the final uncheck at the end of the handler.
                if (!_moduleViewModel.MoveFile(modulesCollection, ModuleViewModel.SignString.Modules))
                {
                    return;
                }
                _moduleViewModel.ModulesInstallation(modulesCollection);
                _moduleViewModel.GetSysModules();
            }

            if (_moduleViewModel.Sign == ModuleViewModel.SignString.Drives)
            {
                var drivesCollection = new List<FileInfo>();

                foreach (var fileInfo in _moduleViewModel.FileInfos)
                {
                    if (fileInfo.IsCheck)
                    {
                        if (!string.IsNullOrEmpty(fileInfo.SignStr))
                        {
                            ScadaWorkbenchManager.ShowMessage("存在系统中已安装的驱动");
                            return;
                        }
                        drivesCollection.Add(fileInfo);
                    }
                }

                if (!_moduleViewModel.MoveFile(drivesCollection, ModuleViewModel.SignString.Drives))
                {
                    return;
                }
                _moduleViewModel.DrivesInstallation(drivesCollection);
                // For drives, the shaded DLL names are refreshed before GetAllDrives reloads the
                // list.
                IODriveInfo.RefreshShadedDllNames();
                _moduleViewModel.GetAllDrives();
            }

            // Reached only when no branch returned early. It passes false to the same delegate
            // that FileInfo.IsCheck raises on each change.
            _moduleViewModel.FilesIsCheckStatusChanged((false));
        }

        private void Btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void datgrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void SelectedAll_Checked(object sender, RoutedEventArgs e)
        {
            _moduleViewModel.FileInfosSelectedAll();
        }

        private void SelectedAll_Unchecked(object sender, RoutedEventArgs e)
        {
            _moduleViewModel.FileInfosUnSelectedAll();
        }
    }
}
