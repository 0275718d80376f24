/*
 * Builds a settings panel for a device. The device constructor wraps the device in a
 * MemobusViewModel, places an AutoView for three named fields inside grid_main, and sets it as the
 * view's ViewModel. SaveModel then passes saving to that view model.
 */
using System;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.IO.MemobusConfig
{
    /// <summary>
    /// MemobusConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class MemobusConfigView : BaseView
    {
        private MemobusViewModel _viewModel;

        /// <summary>
        /// Leaves _viewModel null, so a later SaveModel call throws inside its try block and
        /// returns false.
        /// </summary>
        public MemobusConfigView()
        {
            InitializeComponent();
        }

        public MemobusConfigView(BaseDevice device)
        {
            InitializeComponent();
            _viewModel = new MemobusViewModel(device);
            grid_main.Children.Add(new AutoView(_viewModel,
                                                 1,
                                                 Orientation.Horizontal,
                                                 "DeviceNo", "MaxPackageLength", "StringFormat"));
            ViewModel = _viewModel;

        }

        public override bool SaveModel()
        {
            bool success = true;
            try
            {
                _viewModel.SaveModel();
            }
            catch (Exception)
            {
                // Any exception from saving is swallowed here, and the caller sees only false.
                success = false;
            }
            return success;
        }
    }
}
