/*
 * Pairs a name string with a WPF value converter instance.
 */
using System;

namespace ZALVIRIO.SCADA.VariableBrowser
{
	/// <summary>
    /// 转换器
    /// </summary>
    public class TextConvert
    {
        public string Name { get; set; }

        public System.Windows.Data.IValueConverter Converter { get; set; }
    }
}
