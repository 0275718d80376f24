/*
 * WPF view that edits a simulator device's settings. It wraps the device in a view model and fills
 * the main grid with an automatically generated form that leaves out Cycle, MaxValue and MinValue.
 * Saving goes through the view model.
 */
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.IOCore.Device;
using System;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.View;

namespace ZALVIRIO.SCADA.IO.SimulatorConfig
{
    /// <summary>
    /// SimulatorConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class SimulatorConfigView : BaseView
    {
        /// <summary>
        /// Stays null under the parameterless constructor, so SaveModel then hits an exception and
        /// returns false.
        /// </summary>
        private SimulatorViewModel _viewModel;

        public SimulatorConfigView()
        {
            InitializeComponent();
        }

        public SimulatorConfigView(ZALVIRIO.SCADA.IOCore.Device.BaseDevice device)
        {
            InitializeComponent();

            // 设置ViewModel
            _viewModel = new SimulatorViewModel(device);
            ViewModel = _viewModel;

            // 创建自动UI并添加到Grid
            var autoView = new AutoView(_viewModel,
                1,
                Orientation.Horizontal,
                new[] { "Cycle", "MaxValue", "MinValue" }); // 排除属性
            grid_main.Children.Add(autoView);
        }

        public override bool SaveModel()
        {
            bool result = true;
            try
            {
                _viewModel.SaveModel();
            }
            catch (Exception)
            {
                // Any exception is swallowed, so callers see only false and get no error detail.
                result = false;
            }
            return result;
        }
    }
}
