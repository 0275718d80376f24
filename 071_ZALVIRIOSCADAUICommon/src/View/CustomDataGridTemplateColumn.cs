/*
 * A WPF template column that only adds two settable string properties, DataSource and
 * FilterProperty.
 */
namespace ZALVIRIO.SCADA.UICommon.View
{
    using System.Windows.Controls;

    public class CustomDataGridTemplateColumn : DataGridTemplateColumn
    {
        public string DataSource { get; set; }

        public string FilterProperty { get; set; }
    }
}
