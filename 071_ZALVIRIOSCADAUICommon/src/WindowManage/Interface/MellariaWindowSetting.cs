/*
 * Holds the settings and content for one window, which WindowDisplay copies onto a new WPF Window
 * before showing it modally. The three events let callers react to the window's Loaded, Closing
 * and Closed events without holding the Window itself. WindowDisplay hooks the real window's
 * events and relays them through the Trigger methods. The size values are nullable, and null
 * leaves the window's own default in place.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.ComponentModel.DataAnnotations;

namespace ZALVIRIO.SCADA.UICommon.WindowManage.Interface
{
    public class MellariaWindowSetting
    {
        public event RoutedEventHandler Loaded;
        public event CancelEventHandler Closing;
        public event EventHandler Closed;

        public void TriggerLoaded(object sender, RoutedEventArgs e)
        {
            Loaded?.Invoke(sender, e);
        }
        /// <summary>
        /// Subscribers receive the same CancelEventArgs the window raised, so setting Cancel in a
        /// handler stops the window from closing.
        /// </summary>
        public void TriggerClosing(object sender, CancelEventArgs e)
        {
            Closing?.Invoke(sender, e);
        }
        public void TriggerClosed(object sender, EventArgs e)
        {
            Closed?.Invoke(sender, e);
        }
        public WindowState WindowState
        {
            get;
            set;
        }
        public double? Width
        {
            get;
            set;
        }
        public double? MinWidth
        {
            get;
            set;
        }
        public double? Height
        {
            get;
            set;
        }
        public double? MinHeight
        {
            get;
            set;
        }
        public string Title
        {
            get;
            set;
        }
        public SizeToContent SizeToContent
        {
            get; set;
        }
        public bool? DialogResult {
            get; set;
        }
        public object Content { get; set; }
        public WindowStartupLocation WindowStartupLocation { get; set; }
        public ResizeMode ResizeMode { get; set; }
        public bool ShowInTaskbar { get; set; }

        public MellariaWindowSetting(object content)
        {
            this.Content = content;
        }

        public MellariaWindowSetting()
        {
        }
    }
}
