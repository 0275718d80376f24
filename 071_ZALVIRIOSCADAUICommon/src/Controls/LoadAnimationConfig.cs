/*
 * Holds the state of a loading overlay for a BaseMELLARIAUserControl: the shown flag, the message
 * text and the overlay element, each raising PropertyChanged for binding. IsShown can change only
 * through Show and Hide, which apply the change on the owner's Dispatcher. When called from
 * another thread, they block until the UI thread has run the change. The overlay is built on first
 * read of Content, with its text bound to MsgContent, so later message changes appear without
 * rebuilding it.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace ZALVIRIO.SCADA.UICommon.Controls
{
    /// <summary>
    /// BaseMELLARIAUserControl的加载遮罩：IsShown控制遮罩显示，Content为遮罩本身（半透明底上显示MsgContent）。
    /// Show/Hide可在任意线程调用，切换在所属控件的Dispatcher上完成。
    /// </summary>
    public class LoadAnimationConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// The owner supplies the Dispatcher for IsShown changes. It may be null, in which case
        /// changes run on the caller's thread.
        /// </summary>
        private readonly BaseMELLARIAUserControl _owner;
        private bool _isShown;
        private string _msgContent;
        private object _content;

        public event PropertyChangedEventHandler PropertyChanged;

        public LoadAnimationConfig(BaseMELLARIAUserControl owner)
        {
            _owner = owner;
        }

        public bool IsShown
        {
            get { return _isShown; }
            private set
            {
                // An equal value raises nothing, so repeated Show calls notify only once.
                if (_isShown == value) return;
                _isShown = value;
                OnPropertyChanged(nameof(IsShown));
            }
        }

        /// <summary>
        /// 遮罩上显示的提示文字
        /// </summary>
        public string MsgContent
        {
            get { return _msgContent; }
            set
            {
                if (_msgContent == value) return;
                _msgContent = value;
                OnPropertyChanged(nameof(MsgContent));
            }
        }

        /// <summary>
        /// 遮罩，首次读取时创建
        /// </summary>
        public object Content
        {
            // Building the overlay inside the getter raises no PropertyChanged; only an explicit
            // set notifies. Setting Content to null makes the next read build a fresh overlay.
            get { return _content ?? (_content = CreateOverlay()); }
            set
            {
                if (_content == value) return;
                _content = value;
                OnPropertyChanged(nameof(Content));
            }
        }

        public void Show()
        {
            RunOnOwner(() => IsShown = true);
        }

        public void Hide()
        {
            RunOnOwner(() => IsShown = false);
        }

        private void RunOnOwner(Action action)
        {
            // On the owner's thread, or when there is no owner, the action runs inline. Otherwise
            // Dispatcher.Invoke blocks the caller until the UI thread has run it.
            if (_owner == null || _owner.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _owner.Dispatcher.Invoke(action);
            }
        }

        private object CreateOverlay()
        {
            TextBlock text = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = Brushes.White,
                FontSize = 14
            };
            // The binding's Source is this config rather than a DataContext, so the text follows
            // MsgContent wherever the overlay is placed.
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(MsgContent)) { Source = this });
            // Alpha 0x80 is 128 of 255, giving a roughly half-transparent black backdrop behind
            // the white text.
            return new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)),
                Child = text
            };
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
