/*
 * Hosts the network service configuration page. It receives a NetServer object from the workbench
 * and builds a NetServiceViewModel for it on a background thread. Back on the UI thread, it
 * creates the data grid with import and export toolbar buttons. The grid and its buttons are
 * created only once SetData has built the view model. Saving goes through SaveClick, which hands
 * off to NotifySave subscribers when any exist and otherwise calls Save. Export opens
 * ServiceConfigView to pick services and then a save dialog, while import reads a .snetsv file
 * into the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.NetService;
using ZALVIRIO.SCADA.NetService.NetServiceModules;
using ZALVIRIO.SCADA.NetServiceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Controls.Buttons;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.VariableBrowser;
using Button = System.Windows.Controls.Button;
using MessageBox = ZALVIRIO.SCADA.UICore.Workbench.ScadaWorkbenchManager;

namespace ZALVIRIO.SCADA.NetServiceConfig.View
{
    /// <summary>
    /// NetServiceView.xaml 的交互逻辑
    /// </summary>
    public partial class NetServiceView : BaseMELLARIAUserControl, IView, IUIModule
    {
        /// <summary>
        /// Passed with Id and DisplayName to ScadaWorkbenchExtension.GetModuleDataObject in Init to
        /// fetch this page's data object.
        /// </summary>
        private const string ModuleName = "NetService";

        public NetServiceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When anything subscribes, SaveClick raises this instead of calling Save, so the
        /// subscriber decides how saving happens.
        /// </summary>
        public event System.EventHandler NotifySave;

        public NetServiceViewModel NetServiceViewModel { get; set; }

        /// <summary>
        /// DataGrid
        /// </summary>
        public CustomDataGridView NetServiceGridView { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Assembly-qualified type name of this view; Init passes it to GetModuleDataObject along
        /// with ModuleName.
        /// </summary>
        public string Id { get; set; } = "ZALVIRIO.SCADA.NetServiceConfig.View.NetServiceView,ZALVIRIO.SCADA.NetServiceConfig.dll";

        /// <summary>
        /// 项目路径
        /// </summary>
        public string ProjectPath { get; set; }

        #region
        /// <summary>
        /// 单击了保存按钮
        /// </summary>
        private void SaveClick(object sender, RoutedEventArgs e)
        {
            if (NotifySave == null)
            {
                Save();
            }
            else
            {
                NotifySave(this, EventArgs.Empty);
            }
        }

        public void Save()
        {
            // Returns early only when a view model exists and reports no changes; a null view
            // model falls through to the log branch below.
            if (NetServiceViewModel != null && !NetServiceViewModel.IsModify) return;
            if (NetServiceViewModel != null)
            {
                try
                {
                    NetServiceViewModel.SaveModel();
                }
                catch (Exception ex)
                {
                    // Save failures are shown to the user and logged.
                    ScadaWorkbenchManager.ShowException(ex);
                    Logger.Error(ex.ToString());
                }
            }
            else
            {
                Logger.Info("ViewModel为null");
            }
        }

        public void Close()
        {

        }

        public void Dispose()
        {
        }

        #endregion

        public void Init(params Object[] paramers)
        {
            // A null result leaves the page without a grid, since SetData is never called.
            Object netServiceObj = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName, paramers);
            if (netServiceObj != null)
            {
                SetData(netServiceObj);
            }
        }


        public void SetData(Object netServiceObj)
        {

            // Any object that is not a NetServer is ignored, so no view model is built and no
            // loading animation appears.
            if (netServiceObj is NetServer netService)
            {

                this.AnimationConfig.Show();
                this.AnimationConfig.MsgContent = "正在加载中...";
                // The view model is built off the UI thread while the loading message shows; all
                // control work is marshalled back with Dispatcher.Invoke, because WPF controls
                // must be created and touched on the thread that owns them.
                System.Threading.Thread thr = new System.Threading.Thread(() =>
                {
                    try
                    {
                        NetServiceViewModel = new NetServiceViewModel(netService);

                        this.Dispatcher.Invoke(() =>
                        {

                            //界面
                            this.NetServiceGridView =
                                new CustomDataGridView(this.NetServiceViewModel);
                            this.NetServiceGridView.CreateCol<NetServiceItemViewModel>();
                            // The grid's own save button is routed through SaveClick, so
                            // NotifySave subscribers take over from it too.
                            this.NetServiceGridView.SaveButtonClick += SaveClick;

                            ImageButton importService = new ImageButton("导入本地服务",
                                new Uri("/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Export.svg",
                                    UriKind.Relative))
                            {
                                Margin = new Thickness(8, 0, 0, 0),
                            };
                            importService.Click += Bnt_ImportService;
                            NetServiceGridView.AddToolbarButton(importService);

                            ImageButton exportService = new ImageButton("导出本地服务",
                                new Uri("/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Export.svg",
                                    UriKind.Relative))
                            {
                                Margin = new Thickness(8, 0, 0, 0),
                            };
                            exportService.Click += Bnt_ExportService;
                            NetServiceGridView.AddToolbarButton(exportService);

                            this.DataContext = this.NetServiceViewModel;

                            NetServiceGrid.Children.Add(this.NetServiceGridView);
                            var viewmodel = this.NetServiceViewModel;
                            this.NetServiceGridView.SetDataContext(viewmodel);
                        });
                    }
                    catch (Exception e)
                    {
                        ScadaWorkbenchManager.ShowException(e);
                        Logger.Error(e.ToString());
                    }
                    finally
                    {
                        // Runs whether loading succeeded or threw, so the loading animation is
                        // hidden either way; an exception thrown inside the Dispatcher.Invoke call
                        // above is rethrown on this thread and reaches the catch.
                        this.Dispatcher.Invoke(() => { this.AnimationConfig.Hide(); });
                    }
                });
                thr.Start();
            }

        }

        private void Bnt_ExportService(object sender, RoutedEventArgs e)
        {
            this.ExportService();

        }

        private void SaveFile()
        {

            // With no service modules in the configuration there is nothing to export, so the user
            // is told and no save dialog opens.
            if (this.NetServiceViewModel.ConfigViewModel.Services.Count == 0)
            {
                MessageBox.ShowMessage("未选择导出服务模块", "提示");
                return;
            }

            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Title = "导出另存为";
            dlg.Filter = "SMDC网络服务|*.snetsv";
            // Only a confirmed dialog leads to the view model writing the chosen path.
            if ((bool)dlg.ShowDialog() == true)
            {
                this.NetServiceViewModel.ExportService(dlg.FileName);
            }
        }
        private void ExportService()
        {
            // A ServiceConfigViewModel is built over the page's ConfigViewModel and shown as a
            // modal dialog owned by the main window.
            ServiceConfigViewModel configViewModel = new ServiceConfigViewModel(this.NetServiceViewModel.ConfigViewModel, true);
            ServiceConfigView serviceConfigView = new ServiceConfigView(configViewModel)
            {
                Owner = Application.Current.MainWindow,
            };

            // SaveFile runs only if the dialog's confirm passed name validation and set
            // DialogResult to true; cancelling ends the export.
            if (serviceConfigView.ShowDialog() == true)
            {
                this.SaveFile();
            }
        }

        /// <summary>
        /// 导入本地服务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Bnt_ImportService(object sender, RoutedEventArgs e)
        {
            // Uses the same .snetsv filter as export; a cancelled dialog imports nothing.
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "SMDC网络服务|*.snetsv";
            if ((bool)dlg.ShowDialog() == true)
            {
                this.NetServiceViewModel.ImportService(dlg.FileName);
            }
        }

    }
}
