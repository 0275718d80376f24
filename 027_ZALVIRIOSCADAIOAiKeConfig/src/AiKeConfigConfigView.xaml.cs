/*
 * Wraps a device in an AiKeConfigConfigViewModel, shows it through a generated AutoView and
 * reports whether saving succeeded as a bool.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.IO.AiKeConfig
{
    /// <summary>
    /// AiKeConfigConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class AiKeConfigConfigView : BaseView
    {
        AiKeConfigConfigViewModel _viewModel;       
        public AiKeConfigConfigView()
        {
            InitializeComponent();
        }
        public AiKeConfigConfigView(BaseDevice device)
        {
            InitializeComponent();
            _viewModel = new AiKeConfigConfigViewModel(device);
            // The AutoView is built with 2, horizontal orientation and a list holding only
            // DeviceNo.
            grid_main.Children.Add(new AutoView(_viewModel, 2, Orientation.Horizontal, new string[] { "DeviceNo" }));
            // Assigning ViewModel makes the same instance available to the BaseView base class.
            this.ViewModel = _viewModel;
        }



        /// <summary>
        /// Any exception thrown while saving is caught and returned as false, so callers get only a
        /// status and not the error.
        /// </summary>
        public override bool SaveModel()
        {
            bool result = true;
            try
            {
                _viewModel.SaveModel();
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

    }
}
