/*
 * Lets XAML choose an SVG icon for an SvgViewbox by setting an attached string property. The
 * change callback maps the new value to a packed image resource and assigns it as the viewbox
 * Source.
 */
using SharpVectors.Converters;
using System;
using System.Windows;

namespace ZALVIRIO.SCADA.IOTServiceConfig.Helper
{
    public class SvgHelper
    {
        public static readonly DependencyProperty ImageTypeProperty = DependencyProperty.RegisterAttached(
            "ImageType",
            typeof(string),
            typeof(SvgHelper),
            new PropertyMetadata("", ((dobj, target) =>
            {
                // Only SvgViewbox targets react; on any other element the value is just stored.
                if (dobj is SvgViewbox svg)
                {
                    var newValue = target.NewValue;
                    // Any value other than Dev or DevGroup, including the default empty string,
                    // leaves Source as it was.
                    if (newValue.ToString() == "Dev")
                    {
                        svg.Source = new Uri("pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/Dev.svg", UriKind.Absolute);
                    }
                    else if (newValue.ToString() == "DevGroup")
                    {
                        svg.Source = new Uri("pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/DevGroup.svg", UriKind.Absolute);
                    }
                }

            })));

        public static string GetImageType(DependencyObject obj)
        {
            return (string)obj.GetValue(ImageTypeProperty);
        }

        public static void SetImageType(DependencyObject obj, string value)
        {
            obj.SetValue(ImageTypeProperty, value);
        }
    }
}
