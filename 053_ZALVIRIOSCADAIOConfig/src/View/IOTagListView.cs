using System;
using System.Windows.Controls;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.UICommon.View;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// 设备的IO变量表：内含通用表格，列取自 IOTagViewModel
    /// </summary>
    public class IOTagListView : UserControl
    {
        public IOTagListView(IOLinkServer ioLinkServer)
        {
            IOLinkServer = ioLinkServer;
            DataGridView = new CustomDataGridView();
            DataGridView.CreateCol<IOTagViewModel>();
            DataGridView.SaveButtonClick = (sender, e) => SaveButtonClick?.Invoke(sender, e);
            Content = DataGridView;
        }

        public IOLinkServer IOLinkServer { get; }

        /// <summary>
        /// 变量表格
        /// </summary>
        public CustomDataGridView DataGridView { get; }

        /// <summary>
        /// 表格保存按钮
        /// </summary>
        public EventHandler SaveButtonClick { get; set; }

        public void SetDataContext(IOTagListViewModel viewModel)
        {
            DataContext = viewModel;
            DataGridView.SetDataContext(viewModel);
        }
    }
}
