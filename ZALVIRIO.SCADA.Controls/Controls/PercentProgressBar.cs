/*
 * A WPF progress bar for percentages whose control template is built in code rather than taken
 * from a style. The constructor fixes the range at 0 to 100 and builds the template. The template
 * binds the indicator's fill to the property that IndicatorFillPath names, so a subclass changes
 * the fill by overriding that name. UpdataValue sets Value, and the template's text shows it as a
 * whole percent while ShowText is true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ZALVIRIO.SCADA.Controls.Controls
{
    /// <summary>
    /// 0到100的进度条：轨道、按值伸缩的指示条，ShowText为true时居中显示百分比
    /// </summary>
    public class PercentProgressBar : ProgressBar, IProgressBar
    {
        /// <summary>
        /// Defaults to true, so the percentage shows unless it is turned off.
        /// </summary>
        public static readonly DependencyProperty ShowTextProperty =
            DependencyProperty.Register("ShowText", typeof(bool), typeof(PercentProgressBar), new PropertyMetadata(true));

        public PercentProgressBar()
        {
            Minimum = 0;
            Maximum = 100;
            // Reads IndicatorFillPath through the virtual property, so a subclass's override is
            // used when the template is built.
            Template = CreateTemplate(IndicatorFillPath);
        }

        /// <summary>
        /// 是否显示百分比文字
        /// </summary>
        public bool ShowText
        {
            get { return (bool)GetValue(ShowTextProperty); }
            set { SetValue(ShowTextProperty, value); }
        }

        /// <summary>
        /// 指示条的填充取自该属性
        /// </summary>
        protected virtual string IndicatorFillPath
        {
            get { return "Foreground"; }
        }

        public void UpdataValue(double percent)
        {
            // ProgressBar coerces Value into Minimum..Maximum, so 150 becomes 100 and -5 becomes
            // 0.
            Value = percent;
        }

        private static ControlTemplate CreateTemplate(string indicatorFillPath)
        {
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));

            FrameworkElementFactory track = new FrameworkElementFactory(typeof(Border), "PART_Track");
            track.SetBinding(Border.BackgroundProperty, new Binding("Background") { RelativeSource = RelativeSource.TemplatedParent });
            grid.AppendChild(track);

            // PART_Track and PART_Indicator are the part names ProgressBar looks for. It sets the
            // indicator's width to the track width times the value's share of the range, so a
            // value of 25 fills a quarter.
            FrameworkElementFactory indicator = new FrameworkElementFactory(typeof(Border), "PART_Indicator");
            // Left alignment makes the resized indicator grow from the left edge instead of
            // centring.
            indicator.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            indicator.SetBinding(Border.BackgroundProperty, new Binding(indicatorFillPath) { RelativeSource = RelativeSource.TemplatedParent });
            grid.AppendChild(indicator);

            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            text.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            text.SetValue(TextBlock.ForegroundProperty, Brushes.Black);
            // The format drops decimals, so 42.6 shows as 43%.
            text.SetBinding(TextBlock.TextProperty, new Binding("Value") { RelativeSource = RelativeSource.TemplatedParent, StringFormat = "{0:0}%" });
            text.SetBinding(UIElement.VisibilityProperty, new Binding("ShowText") { RelativeSource = RelativeSource.TemplatedParent, Converter = new BooleanToVisibilityConverter() });
            grid.AppendChild(text);

            return new ControlTemplate(typeof(PercentProgressBar)) { VisualTree = grid };
        }
    }

    /// <summary>
    /// 圆形样式的进度条
    /// </summary>
    public class CircleProgressBar : PercentProgressBar
    {
    }

    /// <summary>
    /// 波浪样式的进度条，指示条用WaveFill填充
    /// </summary>
    public class WaveProgressBar : PercentProgressBar
    {
        public static readonly DependencyProperty WaveFillProperty =
            DependencyProperty.Register("WaveFill", typeof(Brush), typeof(WaveProgressBar), new PropertyMetadata(Brushes.SteelBlue));

        public Brush WaveFill
        {
            get { return (Brush)GetValue(WaveFillProperty); }
            set { SetValue(WaveFillProperty, value); }
        }

        protected override string IndicatorFillPath
        {
            get { return "WaveFill"; }
        }
    }
}
