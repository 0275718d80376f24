/*
 * Switches the WPF application's skin by swapping resource dictionaries in
 * Application.Current.Resources.MergedDictionaries. Apply removes every merged dictionary marked
 * with the skin key. It then loads Themes/<skin>.xaml from this assembly through
 * GetSkinResourceDictionary and records the name in Current, which makes a repeat call with the
 * same name a no-op.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Resources;
using System.Reflection;
using System.Collections.ObjectModel;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.UICommon.Themes
{
    public static class SkinManager
    {
        public static string Current { get; private set; }
        public static string SkinKey { get { return "MELLARIA_SKIN"; } }
        public static void Apply(string skin)
        {
            if (skin == null || skin == Current)
            {
                return;
            }
            var app = Application.Current;
            if (app == null)
            {
                return;
            }

            var mergedDictionaries = app.Resources.MergedDictionaries;
            // Removes only dictionaries that contain the MELLARIA_SKIN key, so every skin XAML must
            // define that key or it will pile up on each switch.
            mergedDictionaries.ClearSkinResourceDictionary();
            foreach (var resource in GetSkinResourceDictionary(skin))
            {
                // Inserted at index 0, so dictionaries merged later still win any key they share
                // with the skin.
                mergedDictionaries.Insert(0, resource);
            }
            Current = skin;
        }

        private static IList<ResourceDictionary> GetSkinResourceDictionary(string skin)
        {
            var skinResourceDictionaries = new List<ResourceDictionary>();
            // For a skin named "Blue" this yields "/<assembly name>;component/Themes/Blue.xaml", a
            // component path into this assembly's resources.
            var uri = string.Format("/{0};component/Themes/{1}.xaml", typeof(SkinManager).Assembly.GetName().Name, skin);

            try
            {
                var dictionary = Application.LoadComponent(new Uri(uri, UriKind.RelativeOrAbsolute)) as ResourceDictionary;
                skinResourceDictionaries.Add(dictionary);
            }
            catch (IOException ex)
            {
                // Only an IOException, such as a missing XAML resource, is logged and swallowed,
                // which leaves the list empty; other exceptions reach the caller of Apply.
                Logger.Warn(ex.ToString());
            }

            return skinResourceDictionaries;
        }

        public static void ClearSkinResourceDictionary(this Collection<ResourceDictionary> mergedDictionaries)
        {
            if (mergedDictionaries == null)
            {
                return;
            }
            // ToList snapshots the matches first, because removing from the collection while
            // enumerating it would throw.
            foreach (var skinDictionary in mergedDictionaries.Where(dic => dic.Contains(SkinKey)).ToList())
            {
                mergedDictionaries.Remove(skinDictionary);
            }
        }
    }
}
