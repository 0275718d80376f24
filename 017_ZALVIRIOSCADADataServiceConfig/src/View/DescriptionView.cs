/*
 * Builds a WPF panel in code. From top to bottom it holds a wrapping TextBlock for the type
 * description, a "描述" label, and a multi-line wrapping TextBox for the editable description. Both
 * text controls are exposed as properties so that callers can fill and read them.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.DataServiceConfig.View
{
    /// <summary>
    ///     链路说明：类型说明（只读）与可编辑的描述
    /// </summary>
    public class DescriptionView : UserControl
    {
        public DescriptionView()
        {
            TypeDescription = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(5) };
            DescriptionText = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 40, Margin = new Thickness(5) };
            var panel = new StackPanel();
            panel.Children.Add(TypeDescription);
            panel.Children.Add(new TextBlock { Text = "描述", Margin = new Thickness(5, 0, 5, 0) });
            panel.Children.Add(DescriptionText);
            Content = panel;
        }

        public TextBlock TypeDescription { get; }

        public TextBox DescriptionText { get; }
    }
}
