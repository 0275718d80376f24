/*
 * Grid settings for one source type: the name of the filter property, a map from column header to
 * property, and a map from name to IValueConverter.
 */
namespace ZALVIRIO.SCADA.VariableBrowser.ViewModel
{
    using System.Collections.Generic;
    using System.Windows.Data;

    /// <summary>
    /// 一种源对象类型的表格设置：列头→属性名，过滤属性，属性名→显示转换器
    /// </summary>
    public class SourceTypeModel
    {
        public string FilterName { get; set; }

        public Dictionary<string, string> ColAndProperty { get; set; }

        public Dictionary<string, IValueConverter> NewColAndProperty { get; set; }
    }
}
