/*
 * Shows a service node project's tag groups with their live values in a tree grid. The constructor
 * only records the token id. Init builds the view model from the root group, then adds the grid
 * and sets DataContext on the UI thread. Dispose releases the view model.
 */
using System;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// GatewayTagView.xaml 的交互逻辑：服务节点工程的变量组（只读）及其实时值
    /// </summary>
    public partial class GatewayTagView : BaseMELLARIAUserControl, IDisposable
    {
        private GatewayTagViewModel _viewModel;

        public string TokenId { get; set; } = "";

        public CustomTreeDataGridView CustomTreeDataGridView { get; set; }

        public GatewayTagView(IGatewayChannel channel, string tokenId, string projectFullPath)
        {
            InitializeComponent();

            // An empty path only logs, shows a message and returns, leaving TokenId at its empty
            // default.
            if (string.IsNullOrEmpty(projectFullPath))
            {
                var error = "无法获取服务器工程文件所在路径，返回";
                Logger.Warn(error);
                ScadaWorkbenchManager.ShowMessage(error);
                return;
            }

            TokenId = tokenId;
        }

        /// <summary>
        /// 以工程的变量根组（TagInfo.scfg）建立视图；可在非UI线程调用
        /// </summary>
        public void Init(IGatewayChannel channel, TagGroup tagGroup)
        {
            if (tagGroup == null)
            {
                Logger.Warn("服务节点界面获取到的TagGroup为null");
                return;
            }
            // TokenId is copied into the view model here, so a later change to the view's TokenId
            // does not reach it.
            _viewModel = new GatewayTagViewModel(channel, new TagServer { RootTagGroup = tagGroup }) { TokenId = TokenId };
            // Invoke blocks the caller until the UI thread has built and attached the grid; the
            // view model itself is created on the calling thread.
            Dispatcher.Invoke(() =>
            {
                CustomTreeDataGridView = new CustomTreeDataGridView(_viewModel.CustomTreeViewModel);
                CustomTreeDataGridView.Init<GatewayTagViewModel.TagDataGridViewModel, GatewayTagItemViewModel>();
                CustomTreeDataGridView.CustomTreeView.MinWidth = 200;
                TagGrid.Children.Add(CustomTreeDataGridView);
                DataContext = _viewModel;
                AnimationConfig.Hide();
            });
        }

        public void Dispose()
        {
            // Null-conditional, so a call before Init or a second call does nothing.
            _viewModel?.Dispose();
            _viewModel = null;
        }
    }
}
