/*
 * Shows the configuration form for a EUROMAP63 device. The device constructor wraps the device in
 * an EUMAP63ViewModel, builds the form from four of its properties with AutoView, and hands the
 * view model to the base view. SaveModel reports the view model's save as true or false.
 */
using ZALVIRIO.SCADA.IO.EUROMAP63;
using ZALVIRIO.SCADA.IOConfig;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.EUROMAP63Config
{
    /// <summary>
    /// EUROMAP63ConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class EUROMAP63ConfigView : BaseView
    {
        private EUMAP63ViewModel _viewModel = null;

        /// <summary>
        /// With this constructor _viewModel stays null, so SaveModel's call throws and it returns
        /// false.
        /// </summary>
        public EUROMAP63ConfigView()
        {
            InitializeComponent();
        }

        public EUROMAP63ConfigView(ZALVIRIO.SCADA.IOCore.Device.BaseDevice device)
        {
            this.InitializeComponent();
            this._viewModel = new EUMAP63ViewModel(device);
            this.grid_main.Children.Add(new AutoView(this._viewModel, 2, Orientation.Horizontal, new string[]
            {
                "DataFileType",
                "CycleTime",
                "ShareFolder",
                "isAlarm"
            }));
            base.ViewModel = this._viewModel;
        }

        public override bool SaveModel()
        {
            bool result = true;
            try
            {
                this._viewModel.SaveModel();
            }
            catch (Exception)
            {
                // Any exception from the save is reduced to false, so callers get no error
                // details.
                result = false;
            }
            return result;
        }
    }

}
