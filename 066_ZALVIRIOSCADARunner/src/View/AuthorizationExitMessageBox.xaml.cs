/*
 * Shows a message with a countdown and raises NotifyClose with a true result when the countdown
 * runs out. A threading timer ticks once a second on a pool thread. Each tick marshals onto the UI
 * thread, where it updates the text and decrements the shared counter. CreateWindowSetting wraps
 * the control as the content of a fixed-size, centred window, and Dispose stops the timer.
 */
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.Runner.View
{
    /// <summary>
    /// Interaction logic for AuthorizationExitMessageBox.xaml
    /// </summary>
    public partial class AuthorizationExitMessageBox : UserControl, IDisposable, INotifyClose
    {
        private Timer _timer;
        private string _msg;
        /// <summary>
        /// Seconds left to show; only read and changed inside the dispatcher callback, so it is
        /// touched on the UI thread alone.
        /// </summary>
        private int _count = 10;
        public event EventHandler<DialogResultEventArgs> NotifyClose;

        public AuthorizationExitMessageBox(string msg)
        {
            InitializeComponent();
            _msg = msg;
            // The first tick comes one second after construction, then one every second, on a
            // thread-pool thread.
            _timer = new Timer(TimerCallback, null, 1000, 1000);
        }

        private void TimerCallback(object state)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Msg_Textblock.Text = $"{_msg}\r\n程序将在{_count}S后退出！";
                // The text is set before this check, so starting from 10 the eleventh tick, about
                // 11 seconds in, shows 0 and raises the close.
                if (_count <= 0)
                {
                    NotifyClose.Invoke(this, new DialogResultEventArgs(true));
                }
                _count--;
            }));
        }

        public MellariaWindowSetting CreateWindowSetting(string title)
        {
            MellariaWindowSetting mellariaWindowSetting = new MellariaWindowSetting
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                Title = title,
                MinHeight = 250,
                MinWidth = 320,
                Content = this
            };
            return mellariaWindowSetting;
        }

        public void Dispose()
        {
            // Disposing the timer stops further ticks, so no more text updates or close events are
            // raised.
            _timer?.Dispose();
            _timer = null;
        }
    }
}
