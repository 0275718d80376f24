/*
 * Contract for a type that builds its own DataGrid column and returns it as a
 * DataGridTemplateColumn.
 */
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.UICommon.View
{
    public interface IDataGridCustomColumn
    {
        /// <summary>
        /// 初始色dataGrid 数据列
        /// </summary>
        /// <returns></returns>
        DataGridTemplateColumn CreateColumn();
    }
}
