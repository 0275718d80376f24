using System;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.UICommon.Common
{
    /// <summary>
    /// 模态消息框：标题、消息正文、可展开的详细信息（异常），底部按钮由InitOK/InitYesNo生成。
    /// 关闭后Result为所按按钮的名称（"OK"、"Yes"、"No"），直接关闭窗口时为null。
    /// </summary>
    public class ScadaDialogContent : Window
    {
        private readonly StackPanel _body = new StackPanel { Margin = new Thickness(12) };
        private readonly StackPanel _buttons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(12, 0, 12, 12)
        };

        public ScadaDialogContent()
        {
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            MinWidth = 320;
            // With SizeToContent, wrapped message text wraps at 800 wide.
            MaxWidth = 800;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ShowInTaskbar = false;
            // Exceptions from reaching the main window, such as a call from another thread, are
            // ignored. The dialog then opens without an owner.
            try
            {
                if (Application.Current?.MainWindow != null && Application.Current.MainWindow.IsVisible)
                {
                    Owner = Application.Current.MainWindow;
                }
            }
            catch (Exception)
            {
            }

            DockPanel panel = new DockPanel();
            // Buttons are added before the body so DockPanel's last child, the body, fills the
            // remaining space.
            DockPanel.SetDock(_buttons, Dock.Bottom);
            panel.Children.Add(_buttons);
            panel.Children.Add(_body);
            Content = panel;
        }

        /// <summary>
        /// 所按按钮："OK"、"Yes"、"No"
        /// </summary>
        public string Result { get; private set; }

        public void InitBody(string caption, string message, object detail)
        {
            Title = caption;
            // Cleared so that repeated calls replace the body instead of stacking it.
            _body.Children.Clear();
            _body.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) });
            if (detail != null)
            {
                _body.Children.Add(new Expander
                {
                    Header = "详细信息",
                    Content = new TextBox
                    {
                        Text = detail.ToString(),
                        IsReadOnly = true,
                        TextWrapping = TextWrapping.Wrap,
                        MaxHeight = 300,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                    }
                });
            }
        }

        public void InitBodyWithException(string caption, string message, Exception ex)
        {
            // A null message falls back to the exception's message. The exception itself becomes
            // the detail, so its ToString text is shown.
            InitBody(caption, message ?? ex?.Message, ex);
        }

        public void InitBodyWithException(string caption, string message, string exceptionMessage)
        {
            InitBody(caption, message ?? exceptionMessage, exceptionMessage);
        }

        public void InitOK()
        {
            _buttons.Children.Clear();
            // OK is both default and cancel, so Enter and Esc both give "OK".
            AddButton("确定", "OK", true, true);
        }

        public void InitYesNo()
        {
            _buttons.Children.Clear();
            // Enter gives "Yes"; Esc gives "No".
            AddButton("是", "Yes", true, false);
            AddButton("否", "No", false, true);
        }

        private void AddButton(string text, string result, bool isDefault, bool isCancel)
        {
            Button button = new Button
            {
                Content = text,
                MinWidth = 80,
                Margin = new Thickness(8, 0, 0, 0),
                IsDefault = isDefault,
                IsCancel = isCancel
            };
            button.Click += (s, e) =>
            {
                Result = result;
                // Close sets no DialogResult; callers read Result, which stays null if the window
                // is closed another way.
                Close();
            };
            _buttons.Children.Add(button);
        }
    }
}
