/*
 * Event handlers for a ResourceDictionary whose templates render an editable TreeView. Each item
 * header is expected to hold a TextBlock and a rename TextBox. The bound TreeNodeBaseViewModel's
 * visibility properties decide which of the two is shown. Right-clicking focuses the clicked item
 * before the press is swallowed. The rename box selects its text and takes focus whenever it
 * appears, and Enter or Esc swap back to the TextBlock. TreeView_Loaded sets CanAddTreeViewItem to
 * true, which allows StackPanel_Loaded to focus new headers.
 */
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZALVIRIO.SCADA.UICommon.Controls.TreeViews
{
    /// <summary>
    /// TreeViewEditable.xaml 的交互逻辑
    /// </summary>
    public partial class TreeViewEditable :  ResourceDictionary
    {
        /// <summary>
        /// Gates StackPanel_Loaded; it stays false until TreeView_Loaded sets it.
        /// </summary>
        public bool CanAddTreeViewItem { get; set; }
        private string _imagePath;
        public void SetImageSource(string imagePath)
        {
            _imagePath = imagePath;
        }

        private void StackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (CanAddTreeViewItem == false)
            {
                return;
            }

            StackPanel sp = sender as StackPanel;

            if (sp == null)
            {
                return;
            }

            // This relies on the template layout: a Grid at StackPanel index 1 holding the TextBox
            // at index 1. Fewer children make the indexer throw ArgumentOutOfRangeException, not
            // return null.
            var grid = sp.Children[1] as Grid;

            if (grid == null)
            {
                return;
            }

            var textbox = grid.Children[1] as TextBox;
            textbox?.Focus();

            if (textbox == null)
            {
                return;
            }

            // Selecting all the text lets the user's first keystroke replace the whole name.
            textbox.SelectAll();
        }

        /// <summary>
        /// 拦截TreeViewDeviceGroups的MouseRightButtonDown事件令其点击就触发treeview item 被选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewDeviceGroups_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // 加了PreviewMouseRightButtonDown拦截之后 引起的MouseRightButtonDown未触发问题因为PreviewUP相当于DOWN和UP按下后再抬起
            TreeViewItem treeViewItem = VisualUpwardSearch<TreeViewItem>(e.OriginalSource as DependencyObject) as TreeViewItem;
            // Focusing a TreeViewItem makes it selected, so a right-click selects the item under
            // the pointer. Setting Handled stops further handling of this press.
            if (treeViewItem != null)
            {
                // 下面2行代码一定要写上,要不然摆在你面前的是一条不归路！！！！！
                treeViewItem.Focus();
                //添加源事件的处理状态为已处理
                e.Handled = true;
            }
        }

        /// <summary>
        /// Walks up the visual parents until the type matches exactly, so subclasses of T are not
        /// matched. It returns null when the root is passed without a match.
        /// </summary>
        private DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            while (source != null && source.GetType() != typeof(T))
                source = VisualTreeHelper.GetParent(source);

            return source;
        }

        private void TreeViewItemTextBoxRename_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null) return;
            var treeNodeViewModel = textBox.DataContext as TreeNodeBaseViewModel;
            if (treeNodeViewModel == null)
                return;
            // Esc only swaps visibility back, leaving the view-model's Name as it was.
            if (e.Key == Key.Escape) //如果按下的键是Esc,则隐藏重命名文本框
            {
                treeNodeViewModel.TreeViewItemTextBlockVisibility = Visibility.Visible;
                treeNodeViewModel.TreeViewItemTextBoxVisibility = Visibility.Hidden;
            }

            if (e.Key == Key.Enter)
            {
                // Enter resets the box text to the view-model's Name before the box is hidden.
                // Neither key is marked handled.
                textBox.Text = treeNodeViewModel.Name;
                treeNodeViewModel.TreeViewItemTextBlockVisibility = Visibility.Visible;
                treeNodeViewModel.TreeViewItemTextBoxVisibility = Visibility.Hidden;
            }
        }

        private void TreeViewItemTextBoxRename_LostFous(object sender, RoutedEventArgs e)
        {

        }
        private void TreeViewItemTextBoxRename_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This runs on every visibility change but acts only when the box becomes visible,
            // whether through Enter/Esc toggling or the view-model.
            if (sender is TextBox textBox && textBox.Visibility == Visibility.Visible)
            {
                textBox.SelectAll();
                textBox.Focus();
            }
        }

        private void TreeView_Loaded(object sender, RoutedEventArgs e)
        {
            CanAddTreeViewItem = true;
        }

        /// <summary>
        /// Gets the template's PART_Header ContentPresenter, casts its first visual child to
        /// StackPanel and returns that panel's child at index 1. The cast throws if that child is
        /// not a StackPanel.
        /// </summary>
        private object FindContentTemplatePart(TreeViewItem treeViewItem)
        {
            if (treeViewItem != null)
            {
               // TreeViewItem对应的容器为ContentPresenter唯一性组件名为PART_Header
               var childTemplatePart = (treeViewItem.Template as ControlTemplate)?.FindName("PART_Header", treeViewItem);
                if (childTemplatePart != null)
                {
                    return ((StackPanel)VisualTreeHelper.GetChild(childTemplatePart as ContentPresenter, 0)).Children[1];
                }
            }

            return null;
        }

        /// <summary>
        /// A depth-first, pre-order search that returns the first descendant of type T at any
        /// depth, or null when there is none or obj is null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            if (obj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    var child = VisualTreeHelper.GetChild(obj, i);
                    if (child is T)
                    {
                        return (T)child;
                    }
                    var childItem = FindVisualChild<T>(child);
                    if (childItem != null) return childItem;
                }
            }
            return default(T);
        }

        public TreeViewItem GetTreeViewItemFromObject(ItemContainerGenerator container, object targetObject)
        {
            return null;
        }

    }
}
