/*
 * Attribute carrying a menu list name string, supplied through its constructor and readable
 * afterward.
 */
using System;

namespace ZALVIRIO.SCADA.UICommon.UIAttribute
{
    public class MenuListNameAttribute : Attribute
    {
        public string MenuListName
        {
            get;
            set;
        }
        public MenuListNameAttribute(string menuListName)
        {
            MenuListName = menuListName;
        }
    }
}
