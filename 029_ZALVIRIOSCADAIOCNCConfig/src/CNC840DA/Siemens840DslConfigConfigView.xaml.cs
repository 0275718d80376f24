/*
 * Shows an editable settings form for one device. The device constructor wraps the device in a
 * Siemens840DslConfigViewModel, has AutoView lay its properties out in two horizontal columns with
 * the name ServerHost passed in, and adds that form to grid_main. SaveModel hands saving to the
 * view model.
 */
using ZALVIRIO.SCADA.IO.CNC.CNC840DA;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZALVIRIO.SCADA.IO.CNCConfig.CNC840DA
{
    /// <summary>
    /// Siemens840DslConfigConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class Siemens840DslConfigConfigView : BaseView
    {
        Siemens840DslConfigViewModel _viewModel;
        public Siemens840DslConfigConfigView()
        {
            InitializeComponent();
        }

        public Siemens840DslConfigConfigView(BaseDevice device)
        {
            InitializeComponent();
            _viewModel = new Siemens840DslConfigViewModel(device);
            var view = new AutoView(_viewModel, 2, Orientation.Horizontal,
                  new string[] { "ServerHost"});
            grid_main.Children.Add(view);
            this.ViewModel = _viewModel;
        }

        /// <summary>
        /// Returns true only when the view model's save finishes without throwing; the exception
        /// itself is dropped. With the parameterless constructor _viewModel stays null, so the call
        /// throws and false comes back.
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
