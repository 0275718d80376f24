/*
 * Shows a list of text lines as an HTML page in the embedded WebBrowser, and disposes that browser
 * when the view is closed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.ScriptConfig.Helpers;

namespace ZALVIRIO.SCADA.ScriptConfig.View
{
    /// <summary>
    /// HelpInfo.xaml 的交互逻辑
    /// </summary>
    public partial class HelpInfo : UserControl, IBottomView
    {
        public HelpInfo()
        {
            InitializeComponent();
        }

        public void ShowInfo(List<string> infos)
        {
            // A null or empty list returns early, so the browser keeps whatever page it showed
            // last.
            if (infos == null || infos.Count <= 0)
                return;
            WebBrowser1.NavigateToString(HtmlHelper.GenerateHtml(infos));
        }

        public void Close()
        {
            WebBrowser1.Dispose();
        }
    }
}
