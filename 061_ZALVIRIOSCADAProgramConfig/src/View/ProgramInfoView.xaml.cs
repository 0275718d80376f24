/*
 * Module view that shows a program server as a tree beside an editable data grid. Init looks up
 * the server object for this module's Id and display name. SetData builds its view model on a
 * background thread, then creates and binds the tree and grid on the UI thread. Selecting a tree
 * node swaps the grid to that node's collection. The grid's save button either saves directly or
 * defers to a NotifySave subscriber.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.ProgramConfig.ViewModel;
using ZALVIRIO.SCADA.Program;
using System.Threading;
using System.Windows.Threading;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICore.Workbench;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICommon.View;
using CustomTreeView = ZALVIRIO.SCADA.UICommon.View.CustomTreeView;

namespace ZALVIRIO.SCADA.ProgramConfig.View
{
    /// <summary>
    /// ProgramInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class ProgramInfoView : BaseMELLARIAUserControl, IView,IUIModule
    {
        public ProgramServerViewModel ViewModel { get; set; }

        public CustomTreeView CustomTreeView { get; set; }

        public CustomDataGridView DataGridView { get; set; }

        public string DisplayName { get; set; }
        /// <summary>
        /// Used together with DisplayName in Init to look up this module's ProgramServer data.
        /// </summary>
        public string Id { get; set; } = "ZALVIRIO.SCADA.ProgramConfig.ProgramInfoView,ZALVIRIO.SCADA.ProgramConfig.dll";

        public ProgramInfoView()
        {
            InitializeComponent();
        }

        public void Init(params object[] paramers)
        {
            var programServer = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, "ProgramServer", paramers);
            if (programServer != null)
                SetData(programServer);
        }

        private void SetData(object programServerObj)
        {
            // Anything that is not a ProgramServer is ignored, and no loading indicator appears.
            var programServer = programServerObj as ProgramServer;
            if (programServer != null)
            {
                AnimationConfig.Show();
                AnimationConfig.MsgContent = "正在加载中...";
                new Thread(new ThreadStart(() => 
                {
                    try
                    {
                        // The view model is built off the UI thread, and everything that touches
                        // controls is marshalled back through the Dispatcher.
                        ViewModel = new ProgramServerViewModel(programServer);

                        this.Dispatcher?.Invoke(() =>
                        {
                            CustomTreeView = new CustomTreeView(ViewModel.CustomTreeViewModel, false, false);
                            CustomTreeView.TreeViewSelectedItemChangeHandler += TreeViewChangeSelectedItem;
                            Tree.Children.Add(CustomTreeView);
                            //树第一级不能拖动
                            ViewModel.CustomTreeViewModel.ChildViewModels[0].AllowMove = false;

                            // The grid starts on the collection of the first top-level node. If no
                            // node exists, ChildViewModels[0] throws and the catch block reports
                            // the error.
                            DataGridView = new CustomDataGridView(ViewModel.CustomTreeViewModel.ChildViewModels[0].DataCollection as ProgramInfosViewModel);
                            DataGridView.CreateCol<ProgramInfoViewModel>();
                            DataGridView.DataGrid.CanUserDeleteRows = false;
                            // The last column takes up the remaining width.
                            DataGridView.DataGrid.Columns[DataGridView.DataGrid.Columns.Count - 1].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                            DataGridView.SaveButtonClick += SaveClick;
                            grid.Children.Clear();
                            grid.Children.Add(DataGridView);
                            this.DataContext = ViewModel;
                            // Reset after binding so the freshly loaded view starts out
                            // unmodified.
                            ViewModel.IsModify = false;
                        });
                    }
                    catch (Exception ex)
                    {
                        ScadaWorkbenchManager.ShowException(ex);
                        Logger.Error(ex.ToString());
                    }
                    finally
                    {
                        // The loading indicator is hidden whether loading succeeded or failed.
                        this.Dispatcher?.Invoke(() =>
                        {
                            AnimationConfig.Hide();
                        });
                    }
               })).Start();
            }
        }

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            // With no NotifySave subscriber the view saves itself. Otherwise only the event is
            // raised, and saving is left to the handler.
            if (NotifySave == null)
                Save();
            else
                NotifySave(this, EventArgs.Empty);
        }

        public void Save()
        {
            if (ViewModel != null)
            {
                try
                {
                    ViewModel.SaveModel();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                // With no view model, because nothing was loaded or the load failed, the save is
                // skipped and only logged.
                Logger.Info("ViewModel为null");
            }
        }

        private void TreeViewChangeSelectedItem(object obj)
        {
            if (obj == null)
            {
                return;
            }
            // Selected items must be ProgramInfoTreeNode, and any other type throws an
            // InvalidCastException.
            ProgramInfoTreeNode node = (ProgramInfoTreeNode)obj;

            // Replaces the grid's view model and rebinds ItemsSource to the new node's child rows.
            DataGridView.SetDataContext((ProgramInfosViewModel)node.DataCollection);
            DataGridView.DataGrid.ItemsSource = DataGridView.ViewModel.ChildViewModels;
        }

        public void Close()
        { 
            
        }

        public event EventHandler NotifySave;
    }
}
