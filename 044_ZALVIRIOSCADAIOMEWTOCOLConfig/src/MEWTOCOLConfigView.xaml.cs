namespace ZALVIRIO.SCADA.IO.MEWTOCOLConfig
{
    using System;
    using System.Windows;
    using ZALVIRIO.SCADA.IOCore.Device;
    using ZALVIRIO.SCADA.UICommon.AutoUI;
    using ZALVIRIO.SCADA.UICommon.View;
    using ZALVIRIO.SCADA.UICommon.ViewModel;

    /// <summary>
    /// MEWTOCOLConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class MEWTOCOLConfigView : BaseView
    {
        private MEWTOCOLViewModel _viewModel;
        /// <summary>
        /// Initializes a new instance of the <see cref="MEWTOCOLConfigView"/> class.
        /// </summary>
        public MEWTOCOLConfigView()
        {
            // This constructor leaves _viewModel null, so a later SaveModel call throws inside its
            // try and returns false.
            this.InitializeComponent();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="MEWTOCOLConfigView"/> class.
        /// </summary>
        public MEWTOCOLConfigView(BaseDevice device)
        {
            this.InitializeComponent();
            this._viewModel = new MEWTOCOLViewModel(device);
            this.grid_main.Children.Add(new AutoView(_viewModel,1,System.Windows.Controls.Orientation.Vertical,"DeviceNo", "StringFormat", "MaxPackageLength"));
            this.ViewModel = this._viewModel;
        }
        public override bool SaveModel()
        {
            bool isSave = true;
            try
            {
                this._viewModel.SaveModel();
            }
            catch (Exception)
            {
                // Any exception is swallowed, so callers only learn that the save failed, not why.
                isSave = false;
            }
            return isSave;
        }
    }
}
