/*
 * Builds a WPF configuration view for a device: the device constructor wraps the device in a
 * FINSSerialViewModel and shows it through an AutoView. SaveModel passes saving to that view model
 * and reports success as a bool.
 */
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.FINSSerialConfig
{
    /// <summary>
    /// Interaction logic for FINSSerialConfigView.xaml
    /// </summary>
    public partial class FINSSerialConfigView : BaseView
    {
        FINSSerialViewModel _viewModel;
        public FINSSerialConfigView()
            : base()
        {
            InitializeComponent();
        }

        public FINSSerialConfigView(BaseDevice device)
            : base()
        {
            InitializeComponent();
            _viewModel = new FINSSerialViewModel(device);
            this.grid_main.Children.Add(new AutoView(_viewModel, 2, Orientation.Horizontal, new string[] { "StringFormat" }));
            // Hands the same view model instance that the AutoView edits to the base class
            // property.
            base.ViewModel = _viewModel;

        }
        public override bool SaveModel()
        {
            bool rtn = true;
            try
            {
                this._viewModel.SaveModel();
            }
            catch (Exception)
            {
                // Any exception from saving is swallowed and reported as false, including the null
                // reference thrown when the parameterless constructor left _viewModel unset.
                rtn = false;
            }

            return rtn;
        }


    }
}
