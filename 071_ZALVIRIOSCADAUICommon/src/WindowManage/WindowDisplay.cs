/*
 * Builds a WPF Window from a MellariaWindowSetting, shows it modally and returns its DialogResult.
 * CopyProperty transfers the settings and relays the window's Loaded, Closing and Closed events
 * back to the setting object. It also wires two ways to end the dialog: content implementing
 * INotifyClose can close it with a result, and clicking a default button sets the result to true.
 */
using System;
using System.Windows;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.UICommon.WindowManage
{
    /// <summary>
    /// Opens a modal WPF window whose properties, events and close behaviour come from an
    /// MellariaWindowSetting.
    /// </summary>
    public class WindowDisplay : IWindowDisplay
    {
        protected virtual void CopyProperty(Window window, MellariaWindowSetting windowSetting)
        {
            window.Title = windowSetting.Title;
            window.WindowState = windowSetting.WindowState;
            window.Content = windowSetting.Content;
            window.WindowStartupLocation = windowSetting.WindowStartupLocation;
            window.ResizeMode = windowSetting.ResizeMode;
            window.UseLayoutRounding = true;
            window.ShowInTaskbar = windowSetting.ShowInTaskbar;
            window.SizeToContent = windowSetting.SizeToContent;
            // Setting Owner can throw, for example when the main window has not been shown yet;
            // the failure is ignored and the window opens without an owner.
            try
            {
                window.Owner = Application.Current.MainWindow;
            }
            catch (Exception)
            {

            }
            // Only non-null sizes are applied, so unset values keep the Window defaults.
            if (windowSetting.Height != null)
            {
                window.Height = windowSetting.Height.Value;
            }
            if (windowSetting.Width != null)
            {
                window.Width = windowSetting.Width.Value;
            }
            if (windowSetting.MinWidth != null)
            {
                window.MinWidth = windowSetting.MinWidth.Value;
            }
            if (windowSetting.MinHeight != null)
            {
                window.MinHeight = windowSetting.MinHeight.Value;
            }
            window.Loaded += (sender, e) => { windowSetting.TriggerLoaded(sender, e); };
            window.Closing += (sender, e) => { windowSetting.TriggerClosing(sender, e); };
            window.Closed += (sender, e) => { windowSetting.TriggerClosed(sender, e); };

            INotifyClose notifyClose = windowSetting.Content as INotifyClose;
            if (notifyClose != null)
            {
                // The content ends the dialog itself by raising NotifyClose, and its DialogResult
                // becomes the value ShowWindow returns.
                notifyClose.NotifyClose += new EventHandler<DialogResultEventArgs>((sender, e) =>
                {
                    window.DialogResult = e.DialogResult;
                    window.Close();
                });
            }
            if (windowSetting.Content != null)
            {
                RoutedEventHandler defaultButtonClickEventHandler = new RoutedEventHandler((sender, e) =>
                {
                    Button button = e.OriginalSource as Button;
                    if (button != null && button.IsDefault)
                    {
                        // An existing result is kept; otherwise a click on a button with IsDefault
                        // set, such as an OK button, makes ShowDialog return true.
                        if (window.DialogResult == null)
                            window.DialogResult = true;
                    }
                });
                // AddHandler catches Click events bubbling up from any button inside the content.
                window.AddHandler(ButtonBase.ClickEvent, defaultButtonClickEventHandler);
            }
        }

        #region IWindowDisplay Members

        public virtual bool? ShowWindow(MellariaWindowSetting windowSetting)
        {
            if (windowSetting == null)
            {
                return null;
            }
            Window win = new Window();
            CopyProperty(win, windowSetting);
            win.KeyDown += Window_KeyDown;
            // ShowDialog blocks until the window closes; after that, content implementing
            // IDisposable is disposed and the key handler is detached.
            bool? result = win.ShowDialog();
            (windowSetting.Content as IDisposable)?.Dispose();
            win.KeyDown -= Window_KeyDown;
            return result;
        }
        #endregion
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
