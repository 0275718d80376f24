/*
 * Shows a block of text in a WPF user control and wraps the control in a centered, resizable 500
 * by 350 window setting for the window manager to open.
 */
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.UICore.Project.View
{
    public partial class PointStatistics : UserControl
    {
        public PointStatistics()
        {
            this.InitializeComponent();
        }

        public void SetContent(string content)
        {
            // Overwrites any earlier text rather than appending to it.
            this.DisplayBox.Text = content;
        }

        public MellariaWindowSetting CreateWindowSetting(string title)
        {
            // Content is this same control instance, and a WPF element can have only one parent at
            // a time.
            return new MellariaWindowSetting
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ResizeMode = ResizeMode.CanResize,
                ShowInTaskbar = false,
                Title = title,
                Height = 350,
                Width = 500,
                Content = this
            };
        }
    }
}
