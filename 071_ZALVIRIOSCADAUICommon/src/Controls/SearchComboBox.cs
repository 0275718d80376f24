/*
 * Editable ComboBox with text search turned on, so typed text selects the matching list item.
 */
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.UICommon.Controls
{
    /// <summary>
    /// 可输入的下拉框，输入时按文字匹配并选中列表项
    /// </summary>
    public class SearchComboBox : ComboBox
    {
        public SearchComboBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = true;
        }
    }
}
