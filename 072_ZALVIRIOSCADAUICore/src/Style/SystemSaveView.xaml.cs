/*
 * Save-before-close dialog whose DataContext is a CloseInfoViewModel. Its three buttons set
 * ResultString and raise NotifyClose. The dialog result sent with NotifyClose is true for both
 * Save and No, so callers need ResultString to tell those two apart.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.UICore.Style
{
    /// <summary>
    /// 关闭前的保存对话框：勾选要保存的视图，结果为 Save、No 或 Cancel（直接关闭窗口也是 Cancel）
    /// </summary>
    public partial class SystemSaveView : UserControl, INotifyClose
    {
        public SystemSaveView(CloseInfoViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        public event EventHandler<DialogResultEventArgs> NotifyClose;

        public ResultString ResultString { get; private set; } = ResultString.Cancel;

        public MellariaWindowSetting CreateWindowSetting(string title)
        {
            // Fixed at 400 by 300, not resizable, centered on screen and kept out of the taskbar.
            return new MellariaWindowSetting
            {
                Title = title,
                Content = this,
                Width = 400,
                Height = 300,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false
            };
        }

        private void Finish(ResultString result)
        {
            ResultString = result;
            // Example: No gives ResultString.No with a dialog result of true, while only Cancel
            // sends false.
            NotifyClose?.Invoke(this, new DialogResultEventArgs(result != ResultString.Cancel));
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            Finish(ResultString.Save);
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            Finish(ResultString.No);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Finish(ResultString.Cancel);
        }
    }
}
