/*
 * Device configuration page showing CodeType, StringFormat and MaxPackageLength in a generated
 * form bound to a view model built from the device; SaveModel reports success as a bool.
 */
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.IOCore.Device;
using System;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.View;

namespace ZALVIRIO.SCADA.IO.JuShuiConfig
{
    /// <summary>
    /// JuShuiConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class JuShuiConfigView : BaseView
    {
        private JuShuiConfigViewModel _viewModel;

        public JuShuiConfigView(BaseDevice device)
        {
            InitializeComponent();
            _viewModel = new JuShuiConfigViewModel(device);
            ViewModel = _viewModel;
            grid_main.Children.Add(new AutoView(_viewModel, 1, Orientation.Horizontal, new[] { "CodeType", "StringFormat", "MaxPackageLength" }));
        }

        public override bool SaveModel()
        {
            // Any exception during save becomes false; true is returned only when the view model's
            // SaveModel completes.
            try
            {
                _viewModel.SaveModel();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
