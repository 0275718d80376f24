/*
 * An editor view for a device. The device-taking constructor builds a view model and hands it to
 * the base view. SaveModel passes the save on to that view model and reports success as a bool.
 */
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.View;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.PW3335Config
{
    /// <summary>
    /// PW3335ConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class PW3335ConfigView : BaseView
    {
        private PW3335ConfigViewModel _viewModel;

        /// <summary>
        /// This constructor leaves _viewModel null, so a later SaveModel call throws a
        /// NullReferenceException, which is caught, and the method returns false.
        /// </summary>
        public PW3335ConfigView()
        {
            InitializeComponent();
        }

        public PW3335ConfigView(BaseDevice device)
        {
            this.InitializeComponent();

            /// 初始化数据层
            this._viewModel = new PW3335ConfigViewModel(device);
            this.ViewModel = this._viewModel;
        }

        public override bool SaveModel()
        {
            bool result = true;
            // Any exception from the save is swallowed and its details are lost, so callers only
            // see false.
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
