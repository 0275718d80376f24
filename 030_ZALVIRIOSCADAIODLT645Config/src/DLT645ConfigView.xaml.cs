/*
 * Hosts the DLT645 device settings editor. The device constructor builds a view model from the
 * device and adds a generated form for it to the main grid. SaveModel saves through that same view
 * model. The parameterless constructor leaves the view model unset.
 */
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.DLT645Config 
{
    /// <summary>
    /// DLT645ConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class DLT645ConfigView : BaseView
    {
        private DLT645ConfigViewModel _viewModel;

        /// <summary>
        /// 初始化构造函数
        /// </summary>
        public DLT645ConfigView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初始化构造函数
        /// </summary>        
        public DLT645ConfigView(BaseDevice device)
        {
            InitializeComponent();
            _viewModel = new DLT645ConfigViewModel(device);
            // The same view model feeds the generated form and the base view's ViewModel property.
            this.grid_main.Children.Add(
              new AutoView(_viewModel, 2, System.Windows.Controls.Orientation.Horizontal, "MeterAddress"));
            this.ViewModel = _viewModel;
        }

        /// <summary>
        /// 保存模型
        /// </summary>
        public override bool SaveModel()
        {
            // Any exception from saving is caught and reported as false instead of being thrown to
            // the caller.
            bool isSuccess = true;
            try
            {
                _viewModel.SaveModel();
            }
            catch (Exception)
            {
                isSuccess = false;
            }
            return isSuccess;
        }
    }
}
