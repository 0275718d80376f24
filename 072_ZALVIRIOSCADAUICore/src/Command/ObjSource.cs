/*
 * Holds one module's browsable objects by path key, plus column settings per type;
 * UICmdContainer.OpenBrowser merges several modules' ObjSource instances with MergeSource and
 * copies each SourceType into a SourceTypeModel for the variable browser.
 */
namespace ZALVIRIO.SCADA.UICore.Command
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Data;

    public class ObjSource
    {
        public Dictionary<string, object> Source { get; set; } = new Dictionary<string, object>();
        public Dictionary<Type, SourceType> SourceType { get; set; } = new Dictionary<Type, SourceType>();

        /// <summary>
        /// First writer wins: an entry whose key or type already exists is kept, so the merge order
        /// decides duplicates.
        /// </summary>
        public void MergeSource(ObjSource source)
        {
            foreach (var keyValuePair in source.Source)
            {
                if (!this.Source.ContainsKey(keyValuePair.Key))
                {
                    // Keys containing "设备集合" are stored with their first dot-separated segment
                    // replaced by "IO", e.g. "设备集合.A.B" becomes "IO.A.B", and are dropped if that
                    // rewritten key already exists.
                    if (keyValuePair.Key.Contains("设备集合"))
                    {
                        var keys = keyValuePair.Key.Split('.');
                        keys[0] = "IO";
                        var key = string.Join(".", keys);
                        if (!this.Source.ContainsKey(key))
                            this.Source.Add(key, keyValuePair.Value);
                    }
                    else
                    {
                        this.Source.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }

            foreach (var keyValuePair in source.SourceType)
            {
                if (!this.SourceType.ContainsKey(keyValuePair.Key))
                {
                    this.SourceType.Add(keyValuePair.Key, keyValuePair.Value);
                }
            }
        }
    }

    public class SourceType
    {
        public string FilterName { get; set; }
        public Dictionary<string, string> ColAndProperty { get; set; }
        public Dictionary<string, IValueConverter> NewColAndProperty { get; set; }
    }
}
