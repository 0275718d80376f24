/*
 * Builds a context menu from a collection of menu models. Each assignment to CustomMenuItems
 * clears the menu and rebuilds it recursively, with each model's ChildItems becoming that item's
 * submenu. The menu is rebuilt only when the property is set.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.UICommon.Controls
{
    /// <summary>
    /// 由CustomMenuItemModel集合生成的右键菜单：每项一个CustomMenuItem（含子菜单），InsertSeparator的项前加分隔线
    /// </summary>
    public class CustomContextMenu : ContextMenu
    {
        private ObservableCollection<CustomMenuItemModel> _customMenuItems;

        public ObservableCollection<CustomMenuItemModel> CustomMenuItems
        {
            get { return _customMenuItems; }
            set
            {
                _customMenuItems = value;
                // Clearing comes first, so assigning null leaves an empty menu; AddItems returns
                // at once on null models.
                Items.Clear();
                AddItems(Items, value);
            }
        }

        private static void AddItems(ItemCollection items, ObservableCollection<CustomMenuItemModel> models)
        {
            if (models == null)
            {
                return;
            }
            foreach (var model in models)
            {
                // A separator is never the first entry of a level. If the first model has
                // InsertSeparator set, items.Count is 0 and no separator is added.
                if (model.InsertSeparator && items.Count > 0)
                {
                    items.Add(new Separator());
                }
                var menuItem = new CustomMenuItem { UICommand = model.Command };
                // The submenu is filled before the item is added to its parent. A model whose
                // ChildItems is null gives a plain item with no submenu.
                AddItems(menuItem.Items, model.ChildItems);
                items.Add(menuItem);
            }
        }
    }
}
