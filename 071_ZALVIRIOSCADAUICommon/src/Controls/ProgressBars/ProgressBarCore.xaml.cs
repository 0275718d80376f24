/*
 * Progress display control; ShowValue replaces label_Msg's content with the given message.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.UICommon.Controls.ProgressBars
{
    /// <summary>
    /// 進度條
    /// </summary>
    public partial class ProgressBarCore : UserControl
    {
        public ProgressBarCore()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Overwrites the previous message rather than appending to it.
        /// </summary>
        public void ShowValue(string msg)
        {
            label_Msg.Content = msg;
        }
    }
}
