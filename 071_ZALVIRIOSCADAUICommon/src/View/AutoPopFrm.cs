/*
 * Wraps a BaseView in a user control with OK and Cancel buttons docked at the bottom, and reports
 * the outcome through NotifyClose. CreateWindowSetting builds a centered, non-resizable window
 * setting that sizes to this control. It uses the view's Title when no title is passed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.UICommon.View
{
    /// <summary>
    /// 弹出窗体：中间显示ContentSource，下方为确定/取消按钮。
    /// 确定时先调用ContentSource.SaveModel()，成功后以true关闭窗口；取消以false关闭。
    /// </summary>
    public class AutoPopFrm : UserControl, INotifyClose
    {
        private readonly ContentControl _content = new ContentControl();
        private BaseView _contentSource;

        public event EventHandler<DialogResultEventArgs> NotifyClose;

        public AutoPopFrm()
        {
            // IsDefault and IsCancel route Enter and Esc to these buttons' Click handlers.
            Button ok = new Button { Content = "确定", Width = 80, Margin = new Thickness(0, 0, 8, 0), IsDefault = true };
            Button cancel = new Button { Content = "取消", Width = 80, IsCancel = true };
            ok.Click += Ok_Click;
            cancel.Click += Cancel_Click;

            StackPanel buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(8)
            };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            // The content control is added after the docked button row so it fills the space above
            // it.
            panel.Children.Add(_content);
            Content = panel;
        }

        /// <summary>
        /// 弹窗中显示的界面
        /// </summary>
        public BaseView ContentSource
        {
            get { return _contentSource; }
            set
            {
                _contentSource = value;
                // The view itself becomes the displayed content. A null view empties the area, and
                // OK then closes without saving.
                _content.Content = value;
            }
        }

        public MellariaWindowSetting CreateWindowSetting(string title)
        {
            // A null title falls back to ContentSource.Title; if there is neither, the title stays
            // null.
            return new MellariaWindowSetting
            {
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                Title = title ?? ContentSource?.Title,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = this
            };
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // 已处理，窗口的默认按钮处理不再把结果置为true（保存失败时窗口保持打开）
            e.Handled = true;
            // A false result from SaveModel keeps the dialog open without raising any event. With
            // no ContentSource, OK closes with true at once.
            if (ContentSource != null && !ContentSource.SaveModel())
            {
                return;
            }
            NotifyClose?.Invoke(this, new DialogResultEventArgs(true));
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel is also marked handled and reports false through NotifyClose.
            e.Handled = true;
            NotifyClose?.Invoke(this, new DialogResultEventArgs(false));
        }
    }
}
