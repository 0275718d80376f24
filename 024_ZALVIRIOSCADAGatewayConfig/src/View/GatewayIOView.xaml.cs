/*
 * Displays the gateway's IO tags in a tree beside a data grid, and tells the view model which tree
 * node is selected and which grid rows are visible. The constructor only stores the token. The
 * grid, view model and data context are built later in Init, which must receive a non-null
 * DAQManager before the selection and scroll handlers can work. Selecting a node sends its full
 * path and items to UpdateSubTag, and scrolling replaces CurrentShowRowsItem when the visible rows
 * change.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// GatewayIOView.xaml 的交互逻辑
    /// </summary>
    public partial class GatewayIOView :BaseMELLARIAUserControl,IDisposable
    {
        #region Fields

        /// <summary>
        ///     init parameter
        /// </summary>
        private GatewayIOViewModel _viewModel;

        private string _tokenId = "";

        private DAQManager _dAQManager;
        #endregion
        #region Properties

        public string TokenId
        {
            get => _tokenId;
            set => _tokenId = value;
        }

        /// <summary>
        /// Gets or sets the tree control.
        /// </summary>
        /// <value>
        /// The tree control.
        /// </value>
        public CustomTreeDataGridView CustomTreeDataGridView { get; set; }

        #endregion Properties

        #region Constructors

        public GatewayIOView(IGatewayChannel channel, string tokenId,string projectFullPath)
        {
            InitializeComponent();
            
            // Without a project path the token is not stored, and the view shows only the warning.
            if (string.IsNullOrEmpty(projectFullPath))
            {
                var error = "无法获取服务器工程文件所在路径，返回";
                Logger.Warn(error);
                ScadaWorkbenchManager.ShowMessage(error);

                return;
            }

            _tokenId = tokenId;
            
        }

        public void Init(IGatewayChannel channel, DAQManager dAQManager)
        {
            // A null manager leaves the view without a view model, grid or data context.
            if (dAQManager == null)
            {
                Logger.Warn("服务节点界面获取到的DAQManager为null");
                return;
            }
            _dAQManager = dAQManager;
            _viewModel = new GatewayIOViewModel(channel,_dAQManager);
            // The tree grid is created and added to the visual tree on the UI thread, whichever
            // thread calls Init.
            Dispatcher.Invoke(() =>
            {
                InitViewModel();
            });
        }

        #endregion Constructors

        #region Init

        private void InitViewModel()
        {
            // The tree grid and data context are set only when the view model has a manager; the
            // loading animation is hidden either way.
            if (_viewModel.DAQManager != null)
            {
                CustomTreeDataGridView = new CustomTreeDataGridView(_viewModel.TreeViewModel);
                CustomTreeDataGridView.FinishSelect += CustomTreeDataGridView_FinishSelect;
                //initialize
                CustomTreeDataGridView.Init<GatewayIODataGridViewModel, GatewayIOItemViewModel>();
                CustomTreeDataGridView.CustomTreeView.MinWidth = 200;
                IoTagGrid.Children.Add(CustomTreeDataGridView);

                DataContext = _viewModel;
            }
                

            AnimationConfig.Hide();
        }



        #endregion Init

        #region Events

        private void GatewayIOView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollChanged();
        }
        private void CustomTreeDataGridView_FinishSelect(TreeNodeBaseViewModel treeNodeBaseViewModel)
        {
            // A node whose data collection is not a GatewayIODataGridViewModel yields null items,
            // which are still passed along with its path.
            var gatewayIoDataGridViewModel = treeNodeBaseViewModel.DataCollection as GatewayIODataGridViewModel;
            var childrenView =
                gatewayIoDataGridViewModel?.ChildViewModels.Cast<GatewayIOItemViewModel>();
            _viewModel.UpdateSubTag(treeNodeBaseViewModel.GetFullPathNameToRoot(), childrenView);
        }


        private void ScrollChanged()
        {
            // Every item shown in the grid is cast to GatewayIOItemViewModel.
            var currentGridShowItem =
                CustomTreeDataGridView.CustomDataGridView.GetDataGridShowItem().Select(t => (GatewayIOItemViewModel)t)
                    .ToList();

            var rowsChanged = false;
            lock (_viewModel.CurrentShowRowsItem)
            {
                // Rows are compared by reference and by position. For example, three previous rows
                // against three visible ones where only the second differs sets the flag, and any
                // difference in count, such as three against four, also sets it.
                if (currentGridShowItem != null &&
                    currentGridShowItem.Count == _viewModel?.CurrentShowRowsItem?.Count)
                {
                    for (var i = 0; i < currentGridShowItem.Count; i++)
                    {
                        if (currentGridShowItem[i] != _viewModel.CurrentShowRowsItem[i])
                        {
                            // A visible row differs from the one shown before.
                            rowsChanged = true;
                        }
                    }
                }
                else
                {
                    rowsChanged = true;
                }

                if (rowsChanged)
                {
                    // The stored list is replaced only on a change, so a scroll that changes
                    // nothing keeps the same list instance.
                    _viewModel.CurrentShowRowsItem = currentGridShowItem;
                }
            }
        }

        #endregion Events

        #region IDispose
        public void Dispose()
        {
            // Setting the field to null makes a second Dispose call do nothing.
            _viewModel?.Dispose();
            _viewModel = null;
        }
        #endregion
    }
}
