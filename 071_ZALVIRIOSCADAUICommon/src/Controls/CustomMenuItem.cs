/*
 * Menu item driven by an IUICommand. Setting UICommand moves the PropertyChanged subscription from
 * the old command to the new one, makes the command the item's Command, and copies its display
 * name, input key and icon onto the item. Later changes on the command are queued onto the item's
 * Dispatcher, so the copy runs on the UI thread even when the event is raised on another thread.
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
    /// 命令菜单项：标题、图标、快捷键文字取自UICommand，点击执行该命令
    /// </summary>
    public class CustomMenuItem : MenuItem
    {
        private IUICommand _uICommand;

        public IUICommand UICommand
        {
            get { return _uICommand; }
            set
            {
                // Unhooking the old command stops it from updating this item after replacement,
                // and the old command no longer references the item through the event.
                if (_uICommand != null)
                {
                    _uICommand.PropertyChanged -= UICommand_PropertyChanged;
                }
                _uICommand = value;
                Command = value;
                if (value != null)
                {
                    value.PropertyChanged += UICommand_PropertyChanged;
                }
                // When value is null, CopyFromCommand returns early, so the previous header,
                // gesture text and icon stay as they were.
                CopyFromCommand();
            }
        }

        private void UICommand_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(CopyFromCommand));
        }

        private void CopyFromCommand()
        {
            if (_uICommand == null)
            {
                return;
            }
            Header = _uICommand.DisplayName;
            InputGestureText = _uICommand.InputKey;
            // A non-empty Icon path on the command wins. Otherwise the path comes from IconType
            // through UICommandHelper, and its out value is discarded.
            string path = !string.IsNullOrEmpty(_uICommand.Icon) ? _uICommand.Icon : UICommandHelper.GetIconPathWithIconType(_uICommand.IconType, out _);
            if (string.IsNullOrEmpty(path))
            {
                Icon = null;
            }
            else if (path.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
            {
                // A path ending in .svg, in any letter case, is shown in an SvgViewbox, while any
                // other path loads as a bitmap image; both are sized 16 by 16.
                Icon = new SharpVectors.Converters.SvgViewbox { Source = new Uri(path, UriKind.RelativeOrAbsolute), Width = 16, Height = 16 };
            }
            else
            {
                Icon = new Image { Source = new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute)), Width = 16, Height = 16 };
            }
        }
    }
}
