/*
 * A tab control whose template has a button that opens a popup listing the open tabs. Clicking an
 * entry selects the matching tab and closes the popup. The list is rebuilt from Items on every
 * button click and holds only items whose exact type is CloseTabItem. List entries and tabs are
 * matched by header text. IsShowHederText is a bool dependency property that defaults to true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZALVIRIO.SCADA.UICommon.Controls.TabControlTabItems
{
    /// <summary>
    /// 自定义一个TabControl
    /// </summary>
    public class MyTabControl : TabControl
    {
        /// <summary>
        /// Popup按钮
        /// </summary>
        private Button popupButton;
        /// <summary>
        /// The popup and stack panel come from the template in OnApplyTemplate and are filled on
        /// each PopupButton click.
        /// </summary>
        private Popup tableItemListPopup;
        private StackPanel tabItemListStackPanel;
        
        public static readonly DependencyProperty IsShowHederTextProperty;
        
        static MyTabControl()
        {
            // The property is registered in the static constructor before the default style key is
            // overridden, so it exists before any instance is built.
            IsShowHederTextProperty = DependencyProperty.Register("IsShowHederText", typeof(bool), typeof(MyTabControl), new PropertyMetadata(true));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MyTabControl), new FrameworkPropertyMetadata(typeof(MyTabControl)));
        }

        public MyTabControl()
        {
        }

        /// <summary>
        /// 重写模板
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            this.tabItemListStackPanel = this.Template.FindName("TabItemListStackPanel", this) as StackPanel;
            this.tableItemListPopup = this.Template.FindName("TabItemListPopup", this) as Popup;
            this.popupButton = this.Template.FindName("PopupButton", this) as Button;
            // The template must name PopupButton, TabItemListPopup and TabItemListStackPanel; a
            // missing PopupButton makes this subscription throw.
            this.popupButton.Click += this.PopupButton_Click;
        }

        #region 属性
        /// <summary>
        /// 是否显示表头文字
        /// </summary>
        public bool IsShowHederText
        {
            get { return (bool)this.GetValue(IsShowHederTextProperty); }
            set { this.SetValue(IsShowHederTextProperty, value); }
        }
        #endregion

        #region 方法
        /// <summary>
        /// Popup按钮点击事件
        /// </summary>
        /// <param ref="sender"></param>
        /// <param ref="e"></param>
        private void PopupButton_Click(object sender, RoutedEventArgs e)
        {
            // The popup opens first, then its panel is emptied and refilled, so it always lists
            // the current Items rather than those from an earlier click.
            this.tableItemListPopup.IsOpen = true;
            this.tabItemListStackPanel.Children.Clear();
            // 将当前打开的表列出
            foreach (var item in this.Items)
            {
                // The exact type check skips plain TabItems and any subclass of CloseTabItem.
                if (item.GetType() == typeof(CloseTabItem))
                {
                    var menuItem = new MenuItem() { Header = ((CloseTabItem)item).Header, HorizontalAlignment = HorizontalAlignment.Stretch };
                    this.tabItemListStackPanel.Children.Add(menuItem);
                    menuItem.Click += this.MenuItem_Click;
                }
            }
        }

        /// <summary>
        /// 表列表菜单项的单击事件
        /// </summary>
        /// <param ref="sender"></param>
        /// <param ref="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Matching relies on headers being strings; the first CloseTabItem whose header equals
            // this text is selected.
            string headerText = (string)((MenuItem)sender).Header;
            // 选中TabItem
            foreach (var item in this.Items)
            {
                if (item.GetType() == typeof(CloseTabItem) && (string)((CloseTabItem)item).Header == headerText)
                {
                    ((CloseTabItem)item).IsSelected = true;
                    // The popup closes only when a match is found; otherwise it stays open.
                    this.tableItemListPopup.IsOpen = false;
                    return;
                }
            }
        }
        #endregion
    }
}
