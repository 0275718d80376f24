/*
 * A tab item whose template supplies a close button and a header context menu. Clicks on either
 * are turned into a Closing event that carries a ChildCloseModel value. The item removes nothing
 * itself; the subscriber decides which tabs go. A menu entry is identified only by comparing its
 * header text with four fixed captions, so the template's menu headers must match them exactly.
 * FilePath is only stored.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.UICommon.Controls.TabControlTabItems
{
    /// <summary>
    /// Instances are created and listened to by CustomContainer.AddChild, and listed by
    /// MyTabControl's popup.
    /// </summary>
    public class CloseTabItem : TabItem
    {
        #region 字段
        /// <summary>
        /// 关闭按钮
        /// </summary>
        private Button closeButton;

        /// <summary>
        /// 上下文菜单
        /// </summary>
        private ContextMenu headerMenu;

        /// <summary>
        /// 关闭前事件委托
        /// </summary>
        /// <param ref="sender"></param>
        /// <param ref="CloseMode"></param>
        public delegate void CloseingHandler(object sender, ChildCloseModel CloseMode);
        /// <summary>
        /// 关闭前事件
        /// </summary>
        public event CloseingHandler Closing;
        #endregion

        #region 属性
        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath { get; set; }
        #endregion

        #region 构造

        /// <summary>
        /// 静态构造器
        /// </summary>
        static CloseTabItem()
        {
            // The default style key makes WPF look for a style keyed on CloseTabItem, whose
            // template must contain the parts named in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CloseTabItem), new FrameworkPropertyMetadata(typeof(CloseTabItem)));
        }
        #endregion

        #region 方法
        /// <summary>
        /// 重写模板事件
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must contain a Button named CloseButton; if it does not, the as-cast
            // yields null and the subscription below throws.
            this.closeButton = this.Template.FindName("CloseButton", this) as Button;
            this.closeButton.Click += new RoutedEventHandler(this.CloseButton_Click);

            this.headerMenu = this.Template.FindName("HeaderMenu", this) as ContextMenu;
            // Every entry in HeaderMenu is cast to MenuItem and wired to the same handler, which
            // tells them apart by header text.
            foreach (var menuItem in headerMenu.Items)
            {
                (menuItem as MenuItem).Click += this.Menuitem_Click;
            }
        }

        /// <summary>
        /// 菜单选项的点击事件
        /// </summary>
        /// <param ref="sender"></param>
        /// <param ref="e"></param>
        private void Menuitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A header that matches none of the four captions raises no event, and any
                // exception while comparing is swallowed by the empty catch.
                if (((MenuItem)sender).Header.ToString().CompareTo("关闭所有窗口") == 0)
                {
                    this.Close(ChildCloseModel.CloseAll);
                }
                else if (((MenuItem)sender).Header.ToString().CompareTo("关闭左侧窗口") == 0)
                {
                    this.Close(ChildCloseModel.CloseLeft);
                }
                else if (((MenuItem)sender).Header.ToString().CompareTo("关闭右侧窗口") == 0)
                {
                    this.Close(ChildCloseModel.CloseRight);
                }
                else if (((MenuItem)sender).Header.ToString().CompareTo("关闭其他窗口") == 0)
                {
                    this.Close(ChildCloseModel.CloseAllButMe);
                }
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// 关闭按钮的点击事件
        /// </summary>
        /// <param ref="sender"></param>
        /// <param ref="e"></param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close(ChildCloseModel.CloseMe);
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param ref="CloseMode"></param>
        public void Close(ChildCloseModel CloseModel = ChildCloseModel.CloseMe)
        {
            // With no subscriber, closing does nothing and the tab stays.
            if (this.Closing != null)
            {
                Closing(this, CloseModel);
            }
        }
        #endregion
    }
}
