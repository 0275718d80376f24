/*
 * User control pairing a text box bound two-way to LogLocation on the inherited DataContext with a
 * browse button docked on the right. The button opens a file or folder dialog that starts from the
 * current text and writes the chosen path into the text box. The binding then pushes that path to
 * the source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ZALVIRIO.SCADA.UICommon.Controls
{
    /// <summary>
    /// 日志位置选择：文本框绑定DataContext的LogLocation，旁边的按钮按LocationModel打开文件或文件夹选择框
    /// </summary>
    public class LogLocaltionSelecter : UserControl
    {
        private readonly TextBox _location = new TextBox { VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(5) };

        public LogLocaltionSelecter()
        {
            // UpdateSourceTrigger.PropertyChanged pushes every keystroke to LogLocation instead of
            // waiting for focus loss.
            _location.SetBinding(TextBox.TextProperty, new Binding("LogLocation") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            Button browse = new Button { Content = "...", Width = 30, Margin = new Thickness(0, 5, 5, 5) };
            browse.Click += Browse_Click;

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(browse, Dock.Right);
            panel.Children.Add(browse);
            // Because it is added last, the text box fills the remaining DockPanel space;
            // LastChildFill is true by default.
            panel.Children.Add(_location);
            Content = panel;
        }

        /// <summary>
        /// File选择文件，其余选择文件夹
        /// </summary>
        public LogLocationModel LocationModel { get; set; } = LogLocationModel.Floder;

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            string path = null;
            if (LocationModel == LogLocationModel.File)
            {
                var dialog = new Microsoft.Win32.OpenFileDialog { FileName = _location.Text };
                if (dialog.ShowDialog() == true)
                {
                    path = dialog.FileName;
                }
            }
            else
            {
                // Any LocationModel other than File reaches this branch. The current text is used
                // as the starting folder.
                var dialog = new Microsoft.Win32.OpenFolderDialog { InitialDirectory = _location.Text };
                if (dialog.ShowDialog() == true)
                {
                    path = dialog.FolderName;
                }
            }
            // Cancelling either dialog leaves path null, so the text box and its bound value stay
            // unchanged.
            if (path != null)
            {
                _location.Text = path;
            }
        }
    }
}
