/*
 * Button whose Content is rebuilt as a StackPanel of icon and text whenever Text, IconType or
 * DisplayMode changes. Assigning UICommand binds the button to the command, subscribes to its
 * PropertyChanged, and copies display name, icon type, display mode and tooltip into the button's
 * own properties. Later command changes are copied again through the Dispatcher. The icon path
 * comes from UICommand.Icon when that is non-empty, and otherwise from IconType through
 * UICommandHelper.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ZALVIRIO.SCADA.UICommon.Interfaces;

namespace ZALVIRIO.SCADA.UICommon.Controls
{
    /// <summary>
    /// 图标按钮：按DisplayMode排列图标（IconType对应的图片，或UICommand.Icon）与文字。
    /// 设置UICommand后，按钮执行该命令，并随命令的名称、图标、显示模式、提示更新。
    /// 未设置Text/IconType/UICommand时保留XAML中直接给出的Content。
    /// </summary>
    public class IconButton : Button
    {
        /// <summary>
        /// OnUICommandChanged swaps the event subscription. Clearing the command to null
        /// unsubscribes and clears Command, but leaves the last copied text, icon and tooltip in
        /// place.
        /// </summary>
        public static readonly DependencyProperty UICommandProperty = DependencyProperty.Register(
            "UICommand", typeof(IUICommand), typeof(IconButton), new PropertyMetadata(null, OnUICommandChanged));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(IconButton), new PropertyMetadata(null, OnLookChanged));

        public static readonly DependencyProperty IconTypeProperty = DependencyProperty.Register(
            "IconType", typeof(IconType), typeof(IconButton), new PropertyMetadata(IconType.Custom, OnLookChanged));

        public static readonly DependencyProperty DisplayModeProperty = DependencyProperty.Register(
            "DisplayMode", typeof(DisplayMode), typeof(IconButton), new PropertyMetadata(DisplayMode.IconLeft, OnLookChanged));

        public IUICommand UICommand
        {
            get { return (IUICommand)GetValue(UICommandProperty); }
            set { SetValue(UICommandProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IconType IconType
        {
            get { return (IconType)GetValue(IconTypeProperty); }
            set { SetValue(IconTypeProperty, value); }
        }

        public DisplayMode DisplayMode
        {
            get { return (DisplayMode)GetValue(DisplayModeProperty); }
            set { SetValue(DisplayModeProperty, value); }
        }

        private static void OnUICommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IconButton button = (IconButton)d;
            if (e.OldValue is IUICommand oldCommand)
            {
                oldCommand.PropertyChanged -= button.UICommand_PropertyChanged;
            }
            IUICommand command = e.NewValue as IUICommand;
            button.Command = command;
            if (command != null)
            {
                command.PropertyChanged += button.UICommand_PropertyChanged;
                // CopyFromCommand sets three dependency properties, and each one that changes
                // triggers OnLookChanged and UpdateContent. The explicit UpdateContent at its end
                // covers the case where none of them changed, and it also applies a ToolTip-only
                // change.
                button.CopyFromCommand(command);
            }
        }

        private void UICommand_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // BeginInvoke queues the copy onto the button's thread. UICommand is read again when
            // the copy runs because the command may have been replaced or cleared in the meantime.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (UICommand != null)
                {
                    CopyFromCommand(UICommand);
                }
            }));
        }

        private void CopyFromCommand(IUICommand command)
        {
            Text = command.DisplayName;
            IconType = command.IconType;
            DisplayMode = command.DisplayMode;
            ToolTip = command.ToolTip;
            UpdateContent();
        }

        private static void OnLookChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IconButton)d).UpdateContent();
        }

        private void UpdateContent()
        {
            string iconPath = GetIconPath();
            // A command with no name and no icon still passes this check. Content is then rebuilt
            // as a panel holding an empty text block.
            if (string.IsNullOrEmpty(Text) && string.IsNullOrEmpty(iconPath) && UICommand == null)
            {
                return;
            }

            bool showIcon = DisplayMode != DisplayMode.OnlyText && !string.IsNullOrEmpty(iconPath);
            // Text is hidden only when the mode is OnlyIcon and an icon path exists. For example,
            // OnlyIcon without a path gives showIcon false and showText true, so the button still
            // shows text. OnlyText with a path also gives showIcon false and showText true.
            bool showText = DisplayMode != DisplayMode.OnlyIcon || !showIcon;

            // Only IconTop and IconBottom stack vertically. Every other mode, including OnlyIcon
            // and OnlyText, lays out horizontally.
            StackPanel panel = new StackPanel
            {
                Orientation = DisplayMode == DisplayMode.IconTop || DisplayMode == DisplayMode.IconBottom ? Orientation.Vertical : Orientation.Horizontal
            };
            FrameworkElement icon = showIcon ? CreateIcon(iconPath) : null;
            TextBlock text = showText ? new TextBlock { Text = Text, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(2, 0, 2, 0) } : null;
            // Only IconRight and IconBottom put the text before the icon. The loop then skips
            // whichever element is null because it is hidden.
            bool iconFirst = DisplayMode != DisplayMode.IconRight && DisplayMode != DisplayMode.IconBottom;
            foreach (FrameworkElement element in iconFirst ? new[] { icon, text } : new[] { text, icon })
            {
                if (element != null)
                {
                    panel.Children.Add(element);
                }
            }
            Content = panel;
        }

        private string GetIconPath()
        {
            // With no command, the null-conditional yields null, so the path falls through to
            // IconType.
            if (!string.IsNullOrEmpty(UICommand?.Icon))
            {
                return UICommand.Icon;
            }
            return UICommandHelper.GetIconPathWithIconType(IconType, out _);
        }

        private static FrameworkElement CreateIcon(string path)
        {
            Uri uri = new Uri(path, UriKind.RelativeOrAbsolute);
            // The extension check ignores case. Both kinds of icon are 16 by 16 with a 2-pixel
            // margin.
            if (path.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
            {
                return new SharpVectors.Converters.SvgViewbox { Source = uri, Width = 16, Height = 16, Margin = new Thickness(2) };
            }
            return new Image { Source = new BitmapImage(uri), Width = 16, Height = 16, Margin = new Thickness(2) };
        }
    }
}
