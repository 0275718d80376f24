/*
 * Loads the Glyphicons path-geometry resource dictionary from this assembly into one static field,
 * so every caller shares it.
 */
using System;
using System.Windows;

namespace ZALVIRIO.SCADA.UICommon.ViewModel
{
    class Icons
    {
        public Icons()
        {
        }
        public static ResourceDictionary GlyphiconsSource = (ResourceDictionary)Application.LoadComponent(new Uri("/ZALVIRIO.SCADA.UICommon;component/Resources/PathGeometries/Glyphicons.xaml", UriKind.Relative));
    }
}
