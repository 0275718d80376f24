/*
 * Hosts a progress bar control in a modal window: constructors load the XAML and may pass settings
 * to the control, handles are forwarded to it, and Start configures it before blocking.
 */
#pragma warning disable 1591

namespace ZALVIRIO.SCADA.UICommon.Controls.ProgressBars.ProgressBar {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using ZALVIRIO.SCADA.Controls.Controls;
    
    
    public partial class ProgressBarWindow : System.Windows.Window {

        public ProgressBarWindow() {
            
            InitializeComponent();
        }

        public ProgressBarWindow(ProgressBarProperty property) {
            // InitializeComponent must run first, because progressBar is created by the loaded
            // XAML.
            InitializeComponent();

            progressBar.RegisterProperty(property);
        }
        /// <summary>
        /// 注册句柄,用于注册外部所需的处理接口
        /// </summary>
        public void RegisterHandle(IProgressBarHandle handle) {
            progressBar.RegisterHandle(handle);
        }

        /// <summary>
        /// 启动显示语句(主要还是修改这个样式)
        /// </summary>
        public void Start(string text, double maxValue = 100,
            ProgressBarType type = ProgressBarType.Waiting, bool isShowProcess = true) {
            // The control is configured before ShowDialog, because ShowDialog does not return
            // until the window closes.
            progressBar.Show(text, maxValue, type, isShowProcess);
            //进行进度条显示的准备工作
            ShowDialog();
        }
        /// <summary>
        /// 直接关闭进度条控件
        /// </summary>
        public void Stop() {
            // Only the inner control is told to close; this method does not call Close on the
            // window.
            progressBar.Close();
        }
    }
}
