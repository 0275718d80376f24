/*
 * Shows a circle or wave progress bar with a caption, and refreshes its value by polling a
 * registered handle on a timer. Show builds the bar from the stored ProgressBarProperty settings
 * and adds it to the grid. It then starts a thread-pool timer that ticks every 100 ms. Each tick
 * moves onto the UI thread, asks the handle for a raw value, turns it into a percentage of the
 * maximum passed to Show, and pushes it into the bar. Close stops and releases the timer and drops
 * the handle; a later Show creates a new timer.
 */
using ZALVIRIO.SCADA.Controls.Controls;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ZALVIRIO.SCADA.UICommon.Controls.ProgressBars.ProgressBar
{
    /// <summary>
    /// 进度条属性
    /// </summary>
    public class ProgressBarProperty
    {
        #region 属性
        /// <summary>
        /// Colours are kept as strings and parsed by BrushConverter in GetProgressBar, so they must
        /// be in a form it accepts, such as "#RRGGBB".
        /// </summary>
        public string Background { set; get; } = "#F2EEEE";
        public string Foreground { set; get; } = "#1773D1";
        /// <summary>
        /// TextFontsize sizes the caption label; ProgressFontsize sizes the text drawn inside the
        /// bar.
        /// </summary>
        public double TextFontsize { set; get; } = 17;
        public double ProgressFontsize { set; get; } = 25;
        /// <summary>
        /// Height and Width size the progress bar itself, not the whole control.
        /// </summary>
        public double Height { set; get; } = 100;
        public double Width { set; get; } = 100;
        #endregion
    }



    /// <summary>
    /// ProgressBarControl.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressBarControl : UserControl
    {
        /// <summary>
        /// Divisor used by GetValue; it is replaced on every Show.
        /// </summary>
        double _maxValue;
        /// <summary>
        /// The bar most recently built by Show; each timer tick writes its percentage here.
        /// </summary>
        IProgressBar _progressBar;
        ProgressBarProperty _progressBarProperty;
        /// <summary>
        /// Source of raw progress values; it is polled on every tick and cleared by Dispose.
        /// </summary>
        IProgressBarHandle _progressBarHandle;
        /// <summary>
        /// Created stopped in the constructor, started by Show, and set to null by Dispose.
        /// </summary>
        Timer _timer;

        #region 构造
        /// <summary>
        /// 无参构造
        /// </summary>
        public ProgressBarControl() : this(new ProgressBarProperty()) { }

        /// <summary>
        /// 参数构造
        /// </summary>
        /// <param ref="progressBarProperty">进度条属性</param>
        public ProgressBarControl(ProgressBarProperty progressBarProperty)
        {
            _progressBarProperty = progressBarProperty;
            InitializeComponent();

            // Infinite due time and period mean the timer does not fire until Show calls Change.
            _timer = new Timer(UpdataProgress, null, Timeout.Infinite, Timeout.Infinite);
        }
        #endregion

        #region 方法
        /// <summary>
        /// 绑定属性
        /// </summary>
        /// <param ref="progressBarProperty">进度条辅助类</param>
        internal void RegisterProperty(ProgressBarProperty progressBarProperty)
        {
            // Affects only bars built by later Show calls; a bar already on screen keeps its
            // settings.
            _progressBarProperty = progressBarProperty;
        }

        /// <summary>
        /// 绑定句柄
        /// </summary>
        /// <param ref="handle">句柄</param>
        public void RegisterHandle(IProgressBarHandle handle)
        {
            _progressBarHandle = handle;
        }

        /// <summary>
        /// 开始展示进度条
        /// </summary>
        /// <param ref="text">展示的文本</param>
        /// <param ref="maxValue">最大长度</param>
        /// <param ref="type">展示的类型</param>
        /// <param ref="isShowProcess">是否展示进度</param>
        public void Show(string text, double maxValue, ProgressBarType type = ProgressBarType.Circle, bool isShowProcess = true)
        {
            _maxValue = maxValue;
            // GetProgressBar also writes the caption text and font size into the description
            // label.
            _progressBar = GetProgressBar(text, type, isShowProcess);
            // Each Show adds one more bar to the grid; this method removes none.
            grid.Children.Add((_progressBar as RangeBase));
            // After Dispose the timer is null, so a new one is created here and the control can be
            // shown again.
            if (_timer == null)
                _timer = new Timer(UpdataProgress, null, Timeout.Infinite, Timeout.Infinite);
            // The first tick runs at once, then one every 100 ms.
            _timer.Change(0, 100);
        }

        /// <summary>
        /// 实时更新值
        /// </summary>
        /// <param ref="obj"></param>
        private void UpdataProgress(object obj)
        {
            // The callback runs on a thread-pool thread; Dispatcher.Invoke blocks it until the UI
            // thread has read the handle and updated the bar.
            this.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    // If no handle is registered, or the handle throws, the exception is caught
                    // below and that tick changes nothing.
                    double value = _progressBarHandle.UpdataProgressBarValue();
                    value = GetValue(value);
                    _progressBar?.UpdataValue(value);
                }
                catch (Exception)
                { }
            }));
        }

        /// <summary>
        /// 转换成百分比
        /// </summary>
        /// <param ref="value"></param>
        /// <returns></returns>
        private double GetValue(double value)
        {
            // The result is a percentage: a value of 30 with a maximum of 120 gives 25. Math.Abs
            // turns negative results positive. A maximum of 0 gives infinity or NaN from the
            // double division rather than an exception.
            return Math.Abs(value / _maxValue * 100);
        }

        /// <summary>
        /// 获取进度条
        /// </summary>
        /// <param ref="text">展示的文本</param>
        /// <param ref="type">展示的类型</param>
        /// <param ref="isShowProcess">是否展示进度</param>
        /// <returns></returns>
        private IProgressBar GetProgressBar(string text, ProgressBarType type, bool isShowProcess)
        {
            description.FontSize = _progressBarProperty.TextFontsize;
            description.Content = text;
            // Any type other than Circle produces a wave bar.
            if (type == ProgressBarType.Circle)
            {
                var circle = new CircleProgressBar
                {
                    ShowText = isShowProcess
                };
                circle.FontSize = _progressBarProperty.ProgressFontsize;
                circle.Height = _progressBarProperty.Height;
                circle.Width = _progressBarProperty.Width;
                BrushConverter brushConverter = new BrushConverter();
                // ConvertFromString throws for a colour string it cannot parse, and that exception
                // leaves Show.
                Brush background = (Brush)brushConverter.ConvertFromString(_progressBarProperty.Background);
                Brush forground = (Brush)brushConverter.ConvertFromString(_progressBarProperty.Foreground);
                circle.Background = background;
                circle.Foreground = forground;
                return circle;
            }
            else
            {
                var wave = new WaveProgressBar();
                wave.FontSize = _progressBarProperty.ProgressFontsize;
                wave.Height = _progressBarProperty.Height;
                wave.Width = _progressBarProperty.Width;
                BrushConverter brushConverter = new BrushConverter();
                Brush background = (Brush)brushConverter.ConvertFromString(_progressBarProperty.Background);
                Brush forground = (Brush)brushConverter.ConvertFromString(_progressBarProperty.Foreground);
                wave.ShowText = isShowProcess;
                wave.Background = background;
                // The wave bar takes the foreground colour through WaveFill rather than
                // Foreground.
                wave.WaveFill = forground;
                return wave;
            }
        }

        /// <summary>
        /// 关闭进度条
        /// </summary>
        public void Close()
        {
            // Closing is exactly Dispose: the timer stops, but the bar stays in the grid.
            this.Dispose();
        }

        public void Dispose()
        {
            // Changing to Infinite stops further ticks; a callback already running can still
            // finish, and it then finds the handle null and swallows the exception.
            _timer?.Change(Timeout.Infinite, Timeout.Infinite);
            _timer?.Dispose();
            _timer = null;
            _progressBarHandle = null;
        }
        #endregion
    }
}
