/*
 * Supplies an about panel: the constructor writes fixed version text into two labels, a hyperlink
 * click starts a process from the link's absolute URI, and CreateWindowSetting returns a centered,
 * non-resizable 500 by 400 dialog setting hidden from the taskbar, whose content is this same
 * control instance.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace RalmeBex.View
{
	/// <summary>
	/// About.xaml 的交互逻辑
	/// </summary>
	public partial class About : UserControl
	{
		public About()
		{
			InitializeComponent();
			version.Content = "产品版本： 10.0.0.20251215100147";
			AssVersion.Content = "程序版本： 10.0.0.138";

		}


		public void Button_Click(object sender, RoutedEventArgs e)
		{

		}

		/// <summary>
		/// The as cast makes clicks from senders that are not a Hyperlink do nothing.
		/// </summary>
		private void Hyperlink_Click(object sender, RoutedEventArgs e)
		{
			Hyperlink hyperlink = sender as Hyperlink;
			if (hyperlink != null)
			{
				Process.Start(new ProcessStartInfo(hyperlink.NavigateUri.AbsoluteUri));
			}
		}

		public MellariaWindowSetting CreateWindowSetting(string title)
		{
			return new MellariaWindowSetting
			{
				WindowStartupLocation = WindowStartupLocation.CenterScreen,
				ResizeMode = ResizeMode.NoResize,
				ShowInTaskbar = false,
				Title = title,
				Height = 400,
				Width = 500,
				Content = this
			};
		}
	}
}
