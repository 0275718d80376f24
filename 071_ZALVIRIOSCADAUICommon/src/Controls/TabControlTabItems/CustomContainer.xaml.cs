/*
 * A window that holds CloseTabItem tabs in the observable Childrens collection and can switch into
 * a borderless full-screen mode. AddChild shows the window, then either selects the tab that
 * already has the given title or creates one and subscribes to its Closing event. Closetab_Closing
 * carries out the requested close mode on the collection. Some modes replace Childrens with a new
 * collection instead of editing it, so anything bound to the dependency property sees a new
 * instance. Closing the window empties the collection. F11 and Enter switch full screen on and
 * off.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.UICommon.Controls.TabControlTabItems
{
    /// <summary>
    /// CustomContainer.xaml 的交互逻辑
    /// </summary>
    public partial class CustomContainer : Window
    {
        /// <summary>
        /// Holds the full-screen state written by SetFullScreen and SetNormalScreen; it starts as
        /// false.
        /// </summary>
        public static readonly DependencyProperty IsFullScreenProperty =
        DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(CustomContainer), new PropertyMetadata(false));
        /// <summary>
        /// Its metadata default is null; the constructor assigns a fresh collection, so Childrens
        /// is non-null after construction.
        /// </summary>
        public static readonly DependencyProperty ChildrensProperty =
                        DependencyProperty.Register("Childrens", typeof(ObservableCollection<CloseTabItem>), typeof(CustomContainer), new PropertyMetadata(null));
        public bool IsClosed;
        public CustomContainer()
        {
            this.InitializeComponent();
            Childrens = new ObservableCollection<CloseTabItem>();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // The tabs are cleared whether or not a Closing handler set e.Cancel.
            Childrens.Clear();
        }

        /// <summary>
        /// 添加子窗体
        /// </summary>
        /// <param ref="title"></param>
        /// <param ref="uIElement"></param>
        public void AddChild(string title, UIElement uIElement)
        {
            // The window is shown on every call, even when the tab already exists.
            this.Show();
            foreach (CloseTabItem child in Childrens)
            {
                if (child != null)
                {
                    CloseTabItem t = (CloseTabItem)child;
                    // The title acts as the tab's key. The first tab whose header string equals it
                    // is selected and no new tab is made, so AddChild never adds two tabs with the
                    // same title.
                    if (Convert.ToString(t.Header) == title)
                    {
                        t.IsSelected = true;
                        return;
                    }
                }
            }
            var tab = new CloseTabItem
            {
                Content = uIElement,
                Header = title
            };
            // Every tab created here reports its close requests to this window.
            tab.Closing += Closetab_Closing;
            tab.IsSelected = true;
            Childrens.Add(tab);
        }

        private void Closetab_Closing(object sender, ChildCloseModel CloseMode)
        {
            var tab = (CloseTabItem)sender;
            switch (CloseMode)
            {
                case ChildCloseModel.CloseMe:
                    Childrens.Remove(tab);
                    break;
                case ChildCloseModel.CloseLeft:
                    Childrens.Take(Childrens.IndexOf(tab) + 1).ToList().ForEach(t =>
                    {
                    });
                    // This keeps the clicked tab and everything to its right. With tabs A, B, C, D
                    // and the request from C, IndexOf gives 2 and Skip(2) keeps C and D.
                    Childrens = new ObservableCollection<CloseTabItem>(Childrens.Skip(Childrens.IndexOf(tab)));
                    break;
                case ChildCloseModel.CloseRight:
                    Childrens.Skip(Childrens.IndexOf(tab)).ToList().ForEach(t =>
                    {
                    });
                    // This keeps everything up to and including the clicked tab. With A, B, C, D
                    // and the request from B, IndexOf gives 1 and Take(2) keeps A and B.
                    Childrens = new ObservableCollection<CloseTabItem>(Childrens.Take(Childrens.IndexOf(tab) + 1));
                    break;
                case ChildCloseModel.CloseAll:
                    Childrens.Clear();
                    break;
                case ChildCloseModel.CloseAllButMe:
                    // Only the requesting tab survives, in a new collection.
                    Childrens = new ObservableCollection<CloseTabItem>(Childrens.Where(t => t.Equals(tab)));
                    break;
            }
        }

        /// <summary>
        /// F11 enters full screen from normal. F11 or Enter leaves full screen. Enter in normal
        /// mode does nothing here. The key is passed on to the base class in every case.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F11 && this.IsFullScreen == false)
            {
                this.SetFullScreen();
            }
            else if (e.Key == Key.Enter || e.Key == Key.F11)
            {
                if (this.IsFullScreen)
                {
                    this.SetNormalScreen();
                }
            }

            base.OnKeyDown(e);
        }
        public void SetFullScreen()
        {
            Topmost = true;
            // The window is hidden while its border is removed and it is maximised, then shown
            // again. Topmost stays true across the re-show and is cleared afterwards.
            this.Hide();
            this.WindowStyle = WindowStyle.None;
            this.WindowState = WindowState.Maximized;
            this.IsFullScreen = true;
            this.ShowInTaskbar = false;
            this.Show();
            Topmost = false;
        }

        /// <summary>
        /// This undoes SetFullScreen: the border, taskbar entry and normal size come back, and the
        /// window stays visible throughout.
        /// </summary>
        public void SetNormalScreen()
        {
            Topmost = false;
            this.IsFullScreen = false;
            this.ShowInTaskbar = true;
            this.WindowStyle = WindowStyle.SingleBorderWindow;
            this.WindowState = WindowState.Normal;
        }

        public bool IsFullScreen
        {
            get { return (bool)GetValue(IsFullScreenProperty); }
            set { SetValue(IsFullScreenProperty, value); }
        }

        public ObservableCollection<CloseTabItem> Childrens
        {
            get { return (ObservableCollection<CloseTabItem>)GetValue(ChildrensProperty); }
            set { SetValue(ChildrensProperty, value); }
        }
    }
}
