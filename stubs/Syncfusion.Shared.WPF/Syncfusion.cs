// Stand-in for Syncfusion Essential WPF (Syncfusion.Shared.WPF, Syncfusion.Licensing):
// DropDownButtonAdv shows its content in place of a drop-down, and the licence provider has no
// licensed component behind it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Tools.Controls")]

namespace Syncfusion.Windows.Tools.Controls
{
    public class DropDownButtonAdv : ContentControl
    {
        public static readonly DependencyProperty LabelProperty =
            DependencyProperty.Register("Label", typeof(string), typeof(DropDownButtonAdv), new PropertyMetadata(string.Empty));

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }
    }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>
        /// The stand-in holds no licensed component, so the key is neither kept nor checked.
        /// </summary>
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
