/*
 * Wraps any given element by adding it to contentGrid, which exists only after InitializeComponent
 * runs.
 */
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace RalmeBex.View
{
	public partial class OuterContainer : BaseMELLARIAUserControl
	{
		public OuterContainer(FrameworkElement frameworkElement )
		{
			InitializeComponent();
	        contentGrid.Children.Add(frameworkElement);
		}
	}
}
