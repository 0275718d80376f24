using System;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.IO.PF4000Config
{
    /// <summary>
    /// PF4000ConfigView.xaml 的交互逻辑。
    /// </summary>
    public partial class PF4000ConfigView : BaseView
    {
        /// <summary>
        /// 视图模型。
        /// </summary>
        private PF4000ConfigViewModel _viewModel;
   

        public PF4000ConfigView()
        {
            // This constructor creates no view model, so SaveModel on an instance built this way
            // throws internally and returns false.
            this.InitializeComponent();
        }

        public PF4000ConfigView(BaseDevice device)
        {
            this.InitializeComponent();
            this._viewModel = new PF4000ConfigViewModel(device);
            this.grid_main.Children.Add(new UICommon.AutoUI.AutoView(this._viewModel, 2, Orientation.Horizontal, "DeviceNo"));
            // The generated editor and the base ViewModel property share one view model instance.
            this.ViewModel = this._viewModel;
        }

        /// <summary>
        /// 保存数据。
        /// </summary>
        public override bool SaveModel()
        {
            bool result = true;
            // Any exception from the view model is swallowed and turned into false, so callers
            // learn only success or failure, not the error.
            try
            {
                this._viewModel.SaveModel();
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }
    }
}
