/*
 * Tab item owned by a ScadaWorkbench. The close button and the close menu entry both call
 * Close(false), close-all calls the owner's CloseAll, and close-others only raises
 * ClosedAllButThis. ModifyFlag is bound in the constructor, and ParentId and Key are plain
 * settable values.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.UICore.Style
{
    /// <summary>
    /// 工作台中带关闭按钮的视图页。Close 先发 Closing（WorkbenchEventArgs），未取消则从工作台移除并发 Closed。
    /// ModifyFlag 随内容的 DataContext.IsModify 显示未保存标记。
    /// </summary>
    public partial class UCTabItemWithClose : TabItem
    {
        public static readonly DependencyProperty IsDisableCloseProperty =
            DependencyProperty.Register("IsDisableClose", typeof(Visibility), typeof(UCTabItemWithClose), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty ModifyFlagProperty =
            DependencyProperty.Register("ModifyFlag", typeof(Visibility), typeof(UCTabItemWithClose), new PropertyMetadata(Visibility.Collapsed));

        private readonly ScadaWorkbench _owner;

        public UCTabItemWithClose(ScadaWorkbench owner)
        {
            _owner = owner;
            InitializeComponent();
            // The binding path runs through Content to its DataContext, so the flag follows any
            // content set later. When the path cannot be resolved, the fallback keeps the marker
            // collapsed. True maps to Visible and false to Collapsed.
            SetBinding(ModifyFlagProperty, new Binding("Content.DataContext.IsModify")
            {
                Source = this,
                Converter = new BooleanToVisibilityConverter(),
                FallbackValue = Visibility.Collapsed
            });
        }

        public event CancelEventHandler Closing;

        public event EventHandler Closed;

        /// <summary>
        /// 右键“关闭其他”
        /// </summary>
        public event EventHandler ClosedAllButThis;

        public string ImagePath { get; set; }

        /// <summary>
        /// Visible 显示关闭按钮，Collapsed 为固定页
        /// </summary>
        public Visibility IsDisableClose
        {
            get { return (Visibility)GetValue(IsDisableCloseProperty); }
            set { SetValue(IsDisableCloseProperty, value); }
        }

        /// <summary>
        /// 内容有未保存的修改时为 Visible
        /// </summary>
        public Visibility ModifyFlag
        {
            // There is no setter; the value comes from the constructor binding, and a local
            // SetValue would replace that binding.
            get { return (Visibility)GetValue(ModifyFlagProperty); }
        }

        public string ParentId { get; set; }

        public string Key { get; set; }

        public void Close(bool directClose)
        {
            var args = new WorkbenchEventArgs { DirectClose = directClose };
            // Handlers receive DirectClose and may set Cancel. With no handler attached, the tab
            // always closes.
            Closing?.Invoke(this, args);
            if (args.Cancel)
            {
                return;
            }
            // The Contains check lets Close run for a tab that was already removed, and Closed is
            // still raised.
            if (_owner.Items.Contains(this))
            {
                _owner.Items.Remove(this);
            }
            Closed?.Invoke(this, EventArgs.Empty);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        private void CloseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }

        private void CloseOthersMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is closed here; subscribers to ClosedAllButThis decide which tabs to close.
            ClosedAllButThis?.Invoke(this, EventArgs.Empty);
        }

        private void CloseAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            _owner.CloseAll();
        }
    }

    /// <summary>
    /// 视图页关闭参数；DirectClose 时不询问保存
    /// </summary>
    public class WorkbenchEventArgs : CancelEventArgs
    {
        public bool DirectClose { get; set; }
    }
}
