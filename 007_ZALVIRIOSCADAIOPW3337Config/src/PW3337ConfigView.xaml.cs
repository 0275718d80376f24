/*
 * Hosts the PW3337 device configuration page and saves it through its view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.IOCore.Device;
namespace ZALVIRIO.SCADA.IO.PW3337Config
{
    /// <summary>
    /// PW3337ConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class PW3337ConfigView : BaseView
    {
        #region 构造函数
        /// <summary>
        /// This constructor leaves _viewModel null, so a later SaveModel call fails inside the try
        /// block and returns false.
        /// </summary>
        public PW3337ConfigView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The view model is kept in _viewModel and also handed to the base ViewModel, so both
        /// refer to the same object.
        /// </summary>
        public PW3337ConfigView(BaseDevice device)
        {
            this.InitializeComponent();
            _viewModel = new PW3337ConfigViewModel(device);
            ViewModel = _viewModel;
        }
        #endregion

        #region 事件，处理方法

        #region 保存
        /// <summary>
        /// 保存
        /// </summary>
        /// <returns></returns>
        override public bool SaveModel()
        {
            bool flag = true;
            try
            {
                this._viewModel.SaveModel();
            }
            catch (Exception)
            {
                // Any exception from the view model's save is swallowed, and the caller only sees
                // false.
                flag = false;
            }
            return flag;
        }
        #endregion

        #endregion

        PW3337ConfigViewModel _viewModel;
    }
}
