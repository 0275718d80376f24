/*
 * Hosts a device's settings: the device constructor builds a SolvaLorViewModel and makes it the
 * view's ViewModel. SaveModel passes the save to that model and reports any exception as false
 * instead of throwing.
 */
using ZALVIRIO.SCADA.IO.CaldaZaDownloader;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.SolvaLor
{
    /// <summary>
    /// SolvaLorView.xaml 的交互逻辑
    /// </summary>
    public partial class SolvaLorView : UICommon.View.BaseView
    {
        private SolvaLorViewModel _viewModel;

        /// <summary>
        /// 实例化视图
        /// </summary>
        public SolvaLorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 实例化视图
        /// </summary>
        public SolvaLorView(IOCore.Device.BaseDevice device)
        {
            InitializeComponent();
            // The field keeps the typed model that SaveModel uses.
            _viewModel = new SolvaLorViewModel(device);
            ViewModel = _viewModel;
        }

        /// <summary>
        /// 保存模型
        /// </summary>
        public override bool SaveModel()
        {
            var result = true;
            try
            {
                ((BaseViewModel)_viewModel).SaveModel();
            }
            catch (System.Exception)
            {
                // The exception is discarded; callers only learn that saving failed.
                result = false;
            }
            return result;
        }
    }
}
