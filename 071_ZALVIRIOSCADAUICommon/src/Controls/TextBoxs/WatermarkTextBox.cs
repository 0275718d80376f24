/*
 * A TextBox with an extra string dependency property, WaterMark, for a placeholder prompt, drawn
 * by a style keyed to this type.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.UICommon.Controls.TextBoxs
{
    /// <summary>
    /// 带水印提示的文本框
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WaterMarkProperty;
        static WatermarkTextBox()
        {
            // When no value is set, the metadata supplies a fixed prompt string as the default.
            WaterMarkProperty = DependencyProperty.Register("WaterMark",
                typeof(string), typeof(WatermarkTextBox), new PropertyMetadata("请输入文本"));

            // Makes WPF look up a default style keyed by WatermarkTextBox instead of TextBox's, so
            // the watermark can be shown by that style's template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkTextBox),
                new FrameworkPropertyMetadata(typeof(WatermarkTextBox)));
        }

        public string WaterMark
        {
            get => (string)GetValue(WaterMarkProperty);
            set => SetValue(WaterMarkProperty, value);
        }
    }
}
