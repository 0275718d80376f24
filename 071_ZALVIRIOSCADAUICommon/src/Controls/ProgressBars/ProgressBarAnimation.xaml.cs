/*
 * A WPF window that shows a message while other work runs and opens centred on its owner.
 * Background code changes the text through ChangeShowMsg, which runs the update on the window's
 * dispatcher, and closes the window with StopProgressBar.
 */
using System;
using System.Windows;

namespace ZALVIRIO.SCADA.UICommon.Controls.ProgressBars
{
    /// <summary>
    /// ProgressBarAnimation.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressBarAnimation : Window
    {
        /// <summary>
        /// 进度资源选择对话框
        /// </summary>
        public ProgressBarAnimation()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
        }

        /// <summary>
        /// 进度资源选择对话框
        /// </summary>
        public ProgressBarAnimation(string msg)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            // label_Msg only exists after InitializeComponent, so the message must be set after
            // it.
            label_Msg.Content = msg;
        }

        /// <summary>
        /// 改变内容
        /// </summary>
        public void ChangeShowMsg(string msg)
        {
            //异步等待UI线程消息
            Dispatcher.Invoke(new Action(() =>
            {
                // Dispatcher.Invoke is synchronous: the calling thread waits until this runs, at
                // Background priority, after pending input and render work.
                ShowValue(msg);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void StopProgressBar()
        {
            // Close is called directly, so this must be invoked on the window's UI thread.
            Close();
        }
        /// <summary>
        /// 显示消息内容
        /// </summary>
        /// <param name="msg"></param>
        private void ShowValue(string msg)
        {
            label_Msg.Content = msg;
        }
    }
}
