/*
 * Hosts a text box for log output: the constructor registers Write as the logger's external
 * monitor, and each line is appended and scrolled into view.
 */
using System;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.Runner.View
{
    /// <summary>
    /// ConsoleView.xaml 的交互逻辑
    /// </summary>
    public partial class ConsoleView : UserControl
    {
        public ConsoleView()
        {
            InitializeComponent();
            ZALVIRIO.SCADA.RDDC.Common.LoggerHelper._externalMonitor = Write;
        }

        public void Write(string content)
        {
            // BeginInvoke posts the append to the UI thread without blocking the logging thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Box.AppendText(content + Environment.NewLine);
                Box.ScrollToEnd();
            }));
        }
    }
}
