/*
 * A WPF window with a determinate progress bar, a title and an info label, whose range is fixed at
 * construction (0 to 100 by default). Worker code pushes values through either SetProgressBarValue
 * overload. Each overload runs its update on the window's dispatcher and waits for it to finish.
 * The window closes itself once a pushed value reaches the maximum, so callers need not call
 * StopProgressBar afterwards.
 */
using System;
using System.Windows;

namespace ZALVIRIO.SCADA.UICommon.Controls.ProgressBars
{
    /// <summary>
    /// ProgressBarValue.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressBarValue : Window
    {
        /// <summary>
        /// Readonly, so it can only change in a constructor; it is also the value that triggers
        /// auto-close.
        /// </summary>
        private readonly double _maximum = 100;
        /// <summary>
        /// Stays 0 unless the range constructor sets it.
        /// </summary>
        private double _minimun;

        /// <summary>
        /// 进度资源选择对话框
        /// </summary>
        public ProgressBarValue()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// 设置进度对话框的消息区内容
        /// </summary>
        /// <param name="minimun"></param>
        /// <param name="maximum"></param>
        public ProgressBarValue(double minimun, double maximum)
        {
            // The fields are stored before InitializeComponent so that Init can copy them into the
            // XAML progressBar, which does not exist until then.
            _minimun = minimun;
            _maximum = maximum;
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Both constructors call this after InitializeComponent, because progressBar is created
        /// there.
        /// </summary>
        private void Init()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            progressBar.Maximum = _maximum;
            progressBar.Minimum = _minimun;
        }

        /// <summary>
        /// 设置进度条的值
        /// </summary>
        /// <param name="progressValue"></param>
        public void SetProgressBarValue(double progressValue)
        {
            //异步等待UI线程消息
            Dispatcher.Invoke(new Action(() =>
            {
                // Invoke blocks the caller until the UI thread runs this update at Background
                // priority.
                ShowValue(progressValue);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// 设置进度条的值
        /// </summary>
        /// <param name="title"></param>
        /// <param name="progressInfo"></param>
        /// <param name="progressValue"></param>
        public void SetProgressBarValue(string title, string progressInfo, double progressValue)
        {
            //异步等待UI线程消息
            Dispatcher.Invoke(new Action(() =>
            {
                ShowValue(title, progressInfo, progressValue);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// 将值传给ProgressBar
        /// </summary>
        /// <param name="progressValue"></param>
        private void ShowValue(double progressValue)
        {
            progressBar.Value = progressValue;
            // The raw argument is compared, not the ProgressBar's coerced Value. With the default
            // range, 100 or 150 closes the window and 99.9 does not.
            if (progressValue >= _maximum)
                StopProgressBar();
        }
        /// <summary>
        /// 将值传给ProgressBar
        /// </summary>
        /// <param name="title"></param>
        /// <param name="progressInfo"></param>
        /// <param name="progressValue"></param>
        private void ShowValue(string title, string progressInfo, double progressValue)
        {
            // The labels and the value are set in one dispatcher call, so they change together.
            progressBarTitle.Content = title;
            progressBarInfo.Content = progressInfo;
            progressBar.Value = progressValue;
            if (progressValue >= _maximum)
                StopProgressBar();
        }
        /// <summary>
        /// 关闭
        /// </summary>
        public void StopProgressBar()
        {
            // This must run on the UI thread; the ShowValue methods reach it there through the
            // dispatcher.
            Close();
        }
    }
}
