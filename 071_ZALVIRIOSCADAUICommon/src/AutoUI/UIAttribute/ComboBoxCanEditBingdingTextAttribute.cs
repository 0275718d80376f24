/*
 * Marker attribute with no data; per its summary, its presence marks the property bound to an
 * editable ComboBox's text.
 */
using System;

namespace ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute
{
    /// <summary>
    /// ComboBox可编辑时，编辑区域的绑定属性
    /// </summary>
    public class ComboBoxCanEditBingdingTextAttribute : Attribute
    {
        public ComboBoxCanEditBingdingTextAttribute()
        {
        }
    }
}
