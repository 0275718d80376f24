/*
 * Main window for managing installed modules and drives. It creates one ModuleViewModel, binds it
 * as DataContext, and at startup clears temp files and loads both lists. Install buttons set the
 * view model's Sign and open FileSelected modally with the same view model, then clear temp files
 * after it closes. Uninstall buttons ask for confirmation and remove each checked entry by name
 * through a library call. Each attempt's result text goes into DeleteModules or DeleteDrives, the
 * installed list is reloaded, and a result window is shown. Sign must be set before FileSelected
 * is constructed, because its constructor reads it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using InstallationHelper = ZALVIRIO.SCADA.Helper.InstallationHelper;
using ZALVIRIO.SCADA.UICore.Workbench;
using IODriveInfo = ZALVIRIO.SCADA.IOCore.Config.IODriveInfo;

namespace ModuleInstallation
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow
    {
        private ModuleViewModel _moduleViewModel;
        /// <summary>
        /// Temp files are deleted before either list loads, and the shaded DLL names are refreshed
        /// last, after GetAllDrives.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            _moduleViewModel = new ModuleViewModel();
            this.DataContext = _moduleViewModel;
            _moduleViewModel.DeleteTempFile();
            _moduleViewModel.GetSysModules();
            _moduleViewModel.GetAllDrives();
            IODriveInfo.RefreshShadedDllNames();
        }

        private void grid_Modules_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void btn_ModulesInstallation_Click(object sender, RoutedEventArgs e)
        {
            _moduleViewModel.Sign = ModuleViewModel.SignString.Modules;
            // Opens at fixed screen coordinates (500, 300). ShowDialog blocks, so ClearTempFiles
            // below runs only once the dialog has closed.
            var win = new FileSelected(_moduleViewModel)
            {
                WindowStartupLocation = WindowStartupLocation.Manual,
                Left = 500,
                Top = 300
            };
            win.ShowDialog();
            _moduleViewModel.ClearTempFiles();
           
        }

        private void btn_ModulesUninstall_Click(object sender, RoutedEventArgs e)
        {
            // Checked modules are gathered before the question is asked, so the set reflects the
            // moment of the click. DeleteModules is cleared and the result window is created even
            // if the user then declines.
            var needUninstallCollection  = new List<ModulesInfo>();
            _moduleViewModel.DeleteModules.Clear();
            var win = new ModulesDelete(_moduleViewModel);
            foreach (var moduleInfo in _moduleViewModel.Modules)
            {
                if (moduleInfo.IsCheck)
                {
                    needUninstallCollection.Add(moduleInfo);
                }
            }
            _moduleViewModel.Sign = ModuleViewModel.SignString.Modules;
            bool msgResult;
            // Declining unchecks the modules through ModulesIsCheckStatusChanged(false), and
            // nothing is deleted.
            if (ScadaWorkbenchManager.AskQuestion("系统模组可能已经在工程中使用，您确定要卸载？", "卸载系统模组"))
            {
                msgResult = true;
            }
            else
            {
                msgResult = false;
                _moduleViewModel.ModulesIsCheckStatusChanged((false));
            }
            if (msgResult)
            {
                // A failed deletion does not stop the loop. Each attempt adds a new ModulesInfo
                // copy whose SignStr holds the result text, so the result window lists every
                // module that was tried.
                foreach (var moduleInfo in needUninstallCollection)
                {
                    string str = "卸载失败";
                    if (InstallationHelper.Installation.DeleteModules(moduleInfo.Name))
                    {
                        str = "卸载成功";
                    }
                    var drivesInfo = new ModulesInfo(_moduleViewModel) { Name = moduleInfo.Name, Description = moduleInfo.Description, SignStr = str };
                    _moduleViewModel.DeleteModules.Add(drivesInfo);
                }
                // The list is reloaded before the result window opens, so the main grid already
                // reflects the removals behind it.
                _moduleViewModel.GetSysModules();
                win.ShowDialog();
                _moduleViewModel.ModulesIsCheckStatusChanged((false));
            }
        }

        private void ModulesSelectedAll_Checked(object sender, RoutedEventArgs e)
        {
            _moduleViewModel.ModulesSelectedAll();
        }

        private void ModulesSelectedAll_Unchecked(object sender, RoutedEventArgs e)
        {
            _moduleViewModel.ModulesUnSelectedAll();
        }

        private void btn_DrivesInstallation_Click(object sender, RoutedEventArgs e)
        {
            _moduleViewModel.Sign = ModuleViewModel.SignString.Drives;
            _moduleViewModel.Sign = ModuleViewModel.SignString.Drives;
            var win = new FileSelected(_moduleViewModel)
            {
                WindowStartupLocation = WindowStartupLocation.Manual,
                Left = 500,
                Top = 300
            };
            win.ShowDialog();
            _moduleViewModel.ClearTempFiles();
        }

        private void btn_DrivesUninstall_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the module path, the result list is cleared and checked drives are collected
            // only after the user confirms.
            _moduleViewModel.Sign = ModuleViewModel.SignString.Drives;
            var needUninstallCollection = new List<DrivesInfo>();
            bool msgResult;
            if (ScadaWorkbenchManager.AskQuestion("驱动程序可能已在工程中使用，您确定要卸载？", "卸载系统驱动"))
            {
                msgResult = true;
            }
            else
            {
                msgResult = false;
                _moduleViewModel.DrivesIsCheckStatusChanged((false));
            }
            if (msgResult)
            {
                _moduleViewModel.DeleteDrives.Clear();
                var win = new DrivesDelete(_moduleViewModel);
                foreach (var drivesInfo in _moduleViewModel.DrivesInfos)
                {
                    if (drivesInfo.IsCheck)
                    {
                        needUninstallCollection.Add(drivesInfo);
                    }
                }
                // Each drive is uninstalled by name, and GetAllDrives runs after every attempt
                // inside the loop. For example, two checked drives mean two uninstall calls and
                // two reloads.
                foreach (var drivesInfo in needUninstallCollection)
                {
                    string str = "卸载失败";
                    if (IODriveInfo.UnInstallDrive(drivesInfo.Name))
                    {
                        str = "卸载成功";
                    }
                    var di = new DrivesInfo(_moduleViewModel);
                    di.Name = drivesInfo.Name;
                    di.Category = drivesInfo.Category;
                    di.SignStr = str;
                    _moduleViewModel.DeleteDrives.Add(di);
                    _moduleViewModel.GetAllDrives();
                }
                win.ShowDialog();
                _moduleViewModel.DrivesIsCheckStatusChanged((false));
            }
        }

        private void grid_Drives_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void DrivesSelectedAll_Checked(object sender, RoutedEventArgs e)
        {
            _moduleViewModel.DrivesSelectedAll();
        }

        private void DrivesSelectedAll_Unchecked(object sender, RoutedEventArgs e)
        {
            _moduleViewModel.DrivesUnSelectedAll();
        }

        /// <summary>
        /// DeleteTempFile runs after Close has returned.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            _moduleViewModel.DeleteTempFile();
        }

        /// <summary>
        /// Deletes temp files whenever the window's Closed event reaches this handler.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
          _moduleViewModel.DeleteTempFile();
        }
        private void btn_ModulesLook_Click(object sender, RoutedEventArgs e)
        {
            // A relative file name resolves against the process's current directory, and shell
            // execution opens it with the program associated with its extension.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("Modules.syscfg") { UseShellExecute = true });
        }

        private void btn_drivesLook_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("IODrives.syscfg") { UseShellExecute = true });
        }
    }
    /// <summary>
    /// Attribute with no members beyond an empty constructor; it only marks whatever it is applied
    /// to.
    /// </summary>
    internal class NotifyPropertyChangedInvocatorAttribute : System.Attribute
    {

        public NotifyPropertyChangedInvocatorAttribute() { }
    }
}
