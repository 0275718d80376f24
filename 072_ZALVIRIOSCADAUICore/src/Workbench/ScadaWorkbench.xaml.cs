/*
 * A TabControl that hosts workbench views as UCTabItemWithClose tabs keyed by Uid, and that opens,
 * reselects, saves and closes them. Views that implement IView form a parent tree through each
 * tab's ParentId, and GetChildrenAndSelf and GetParentChains rebuild that tree from the current
 * tabs on every call. Closing a tab asks about modified tabs among its descendants and ancestors,
 * and once the tab is closed its descendants are closed too. Saving an IView saves its whole
 * parent chain. The bulk close and save methods work on a snapshot of the tabs, ask once about all
 * modified tabs and treat a null answer as cancel; several of them route UI access through the
 * Dispatcher so they can run off the UI thread. The first two tab positions are held back: new
 * tabs go to index 2 (ProjectView to index 1), and a closable tab picked from the overflow list is
 * moved to index 2.
 */
using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Project.Model;
using ZALVIRIO.SCADA.UICore.Project.View;
using ZALVIRIO.SCADA.UICore.Style;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ZALVIRIO.SCADA.Common.Log;
using System.Threading;
using ZALVIRIO.SCADA.UICommon.Helper;
using System.ComponentModel;

namespace ZALVIRIO.SCADA.UICore.Workbench
{
    public partial class ScadaWorkbench : TabControl, IScadaWorkbench
    {
        /// <summary>
        /// Lowest number GetUid will try next; it only grows, by probing past numbers that are
        /// already in use as tab Uids.
        /// </summary>
        private int _uidRecord;
        /// <summary>
        /// Filled by OnApplyTemplate from the named template parts, so these fields stay null until
        /// the template has been applied.
        /// </summary>
        private Button popupButton;
        private Popup tableItemListPopup;
        private StackPanel tabItemListStackPanel;
        /// <summary>
        /// One shared instance, reused by every CloseAllBut call, which clears its list before and
        /// after each prompt.
        /// </summary>
        private CloseInfoViewModel _closeInfoViewModel = new CloseInfoViewModel();

        public ScadaWorkbench()
        {
            InitializeComponent();                     
        }

        static ScadaWorkbench()
        {
            // Defaults to true. The dependency property is registered here, in the static
            // constructor, rather than in the field initializer.
            IsShowHederTextProperty = DependencyProperty.Register("IsShowHederText", typeof(bool), typeof(ScadaWorkbench), new PropertyMetadata(true));
            // Makes the control look up its style by the ScadaWorkbench type key instead of
            // inheriting the TabControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ScadaWorkbench), new FrameworkPropertyMetadata(typeof(ScadaWorkbench)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must provide parts named TabItemListStackPanel, TabItemListPopup and
            // PopupButton with these types; the direct casts fail on any other type.
            tabItemListStackPanel = (StackPanel)Template.FindName("TabItemListStackPanel", this);
            tableItemListPopup = (Popup)Template.FindName("TabItemListPopup", this);
            popupButton = (Button)Template.FindName("PopupButton", this);
            popupButton.Click += PopupButton_Click;
        }

        public static readonly DependencyProperty IsShowHederTextProperty;

        public bool IsShowHederText
        {
            get { return (bool) GetValue(IsShowHederTextProperty); }
            set { SetValue(IsShowHederTextProperty, value); }
        }
        private void PopupButton_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the overflow list on every open, so it always mirrors the current tabs.
            // Clearing the panel drops the old MenuItems together with their Click handlers.
            tableItemListPopup.IsOpen = true;
            tabItemListStackPanel.Children.Clear();
            foreach (var uCTabItemWithClose in this.Items)
            {
                var temp = uCTabItemWithClose as UCTabItemWithClose;
                if (temp != null)
                {
                    // The Uid is copied so that MenuItem_Click can find the matching tab again.
                    var menuItem = new MenuItem()
                    {
                        Header = temp.Header,
                        Uid = temp.Uid,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch
                    };

                    if (temp.IsSelected)
                    {
                        menuItem.Background = new SolidColorBrush(Color.FromRgb(126, 192, 238));
                    }

                    // A modified tab is listed with a trailing "*". For example, the header "Main"
                    // is shown as "Main*". The tab's own header is left unchanged.
                    if (temp.ModifyFlag == Visibility.Visible)
                    {
                        menuItem.Header = menuItem.Header?.ToString() + "*";
                    }
                    tabItemListStackPanel.Children.Add(menuItem);
                    menuItem.Click += MenuItem_Click;
                }
            }
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            var uid = ((MenuItem)sender).Uid;
            foreach (var uCTabItemWithClose in this.Items)
            {
                var temp = uCTabItemWithClose as UCTabItemWithClose;
                if (temp != null)
                {
                    if (temp.Uid == uid)
                    {
                        // Collapsed means the close button is hidden, so the tab is fixed and is
                        // only selected, where it stands.
                        if (temp.IsDisableClose == Visibility.Collapsed)
                        {
                            temp.IsSelected = true;
                            tableItemListPopup.IsOpen = false;
                        }
                        else
                        {
                            // A closable tab is moved to index 2, the first slot after the two
                            // held-back positions, so the chosen tab comes up front. With two or
                            // fewer items it stays where it is.
                            if (this.Items.Count > 2)
                            {
                                this.Items.Remove(temp);
                                this.Items.Insert(2, temp);
                            }
                            temp.IsSelected = true;
                            tableItemListPopup.IsOpen = false;
                        }
                        return;
                    }
                }
            }
        }

        public void Close(string id,bool directClose= false)
        {
            // Items that are not UCTabItemWithClose turn into null here and are ignored, just as
            // an unknown id is.
            var ucTabItem = Items.Cast<TabItem>().FirstOrDefault(s => s.Uid == id) as UCTabItemWithClose;

            if (ucTabItem == null) return;

            ucTabItem.Close(directClose);
        }

        public bool CloseAll(bool isContainGateway = false)
        {
            // A null id matches no tab Uid, so every tab except the gateway tabs is offered for
            // closing. Nothing is closed if the user cancels the prompt.
            return CloseAllButThis(null, false, isContainGateway);
        }

        private void TabItem_Closing(object sender, CancelEventArgs e)
        {
            var ucTabItem = sender as UCTabItemWithClose;
            if (ucTabItem != null)
            {
                var workbentchArg = e as WorkbenchEventArgs;
                // The prompt runs only for a WorkbenchEventArgs that is not a direct close. Any
                // other CancelEventArgs lets the tab close without questions.
                if (workbentchArg != null && !workbentchArg.DirectClose)
                {
                    var modifiedTables =
                        GetChildrenAndSelf(ucTabItem)
                        .Where(item => item.ModifyFlag == Visibility.Visible)
                        .ToList();

                    // Ancestors are included because saving an IView also saves its parent chain
                    // (see Save), so a modified parent would be affected by this close.
                    var parentChains = GetParentChains(ucTabItem.Content as IView, ucTabItem).ToList();
                    parentChains.RemoveAt(0); //remove self
                    // This Cast requires every item to be a UCTabItemWithClose.
                    modifiedTables.AddRange(
                        this.Items.Cast<UCTabItemWithClose>()
                        .Where(tabItem => tabItem.ModifyFlag == Visibility.Visible && parentChains.Contains<object>(tabItem.Content)));

                    if (modifiedTables.Count > 0)
                    {
                        // A true answer saves all the listed tabs, null cancels the close, and
                        // false closes without saving.
                        var result = modifiedTables.GetMultiItemsQuestionContent(item => Convert.ToString(item.Header)).InternalAskQuestion("提示");

                        if (result == true)
                        {
                            foreach (var modifiedTable in modifiedTables)
                            {
                                if (modifiedTable.Content != null)
                                {
                                    Save(modifiedTable.Content);
                                }
                            }
                        }
                        else if (result == null)
                        {
                            e.Cancel = true;
                        }
                    }
                }
            }
        }

        private void TabItem_Closed(object sender, EventArgs e)
        {
            var ucTabItem = sender as UCTabItemWithClose;
            // Runs after the tab has closed. It closes every descendant view, in the order
            // GetChildrenAndSelf returns them (descendants first, the tab itself last).
            if (ucTabItem != null && ucTabItem.Content != null)
            {
                foreach (var childItem in GetChildrenAndSelf((UCTabItemWithClose)sender))
                {
                    var childView = childItem.Content as IView;
                    if (childView != null)
                    {
                        // Each handler is removed before Close(true) so that closing the child
                        // cannot run TabItem_Closing or TabItem_Closed for it again, and so that
                        // no further save notices come from it.
                        childView.NotifySave -= CustomView_NotifySave;
                    }

                    childItem.Closing -= this.TabItem_Closing;
                    childItem.Closed -= this.TabItem_Closed;

                    childItem.Close(true);
                    // Passes "Close" to the Invoke helper on the content after its tab has been
                    // closed.
                    childItem.Content.Invoke("Close");
                }
            }
        }

        public void ShowView(string header, string id, FrameworkElement view, string imagePath = null, bool isDisableCloseBtn = false,
            string parentId = null, string key = null, ProjectRecord projectRecord = null)
        {
            // A blank id is ignored. An existing id only selects its tab. That is why
            // ShowView(id), which passes a null header, can only reselect a tab and never creates
            // one.
            if (string.IsNullOrWhiteSpace(id)) return;

            var tableItem = this.Items.Cast<TabItem>().FirstOrDefault(s => s.Uid == id);
            if (tableItem != null)
            {
                this.SelectedItem = tableItem;
                return;
            };

            if (string.IsNullOrWhiteSpace(header))
            {
                return;
            }

            UCTabItemWithClose newTabItem = new UCTabItemWithClose(this)
            {
                Header = header,
                ImagePath = imagePath,
                Content = view,
                IsDisableClose = isDisableCloseBtn ? Visibility.Collapsed : Visibility.Visible,
                Uid = id,
                ParentId = parentId,
                Key = key
            };

            // The first removal shifts the menu entries, so the second call removes the entry that
            // was originally third. With four entries A, B, C, D, the menu is left with B and D.
            if (isDisableCloseBtn)
            {
                newTabItem.ContextMenu.Items.RemoveAt(0);
                newTabItem.ContextMenu.Items.RemoveAt(1);
            }
            var customView = view as IView;
            if (customView != null)
            {
                customView.NotifySave += CustomView_NotifySave;
            }

            newTabItem.Closing += this.TabItem_Closing;
            newTabItem.Closed += this.TabItem_Closed;
            newTabItem.ClosedAllButThis += CloseAllButThis;

            // Placement by example: with 0 or 1 items the new tab is appended; with 5 items it
            // goes to index 2, or to index 1 when its id is the ProjectView type name.
            if (id == typeof(ProjectView).FullName && this.Items.Count >= 2)
            {
                this.Items.Insert(1, newTabItem);
            }
            else if (this.Items.Count <= 1)
            {
                this.Items.Add(newTabItem);
            }
            else
            {
                this.Items.Insert(2, newTabItem);
            }
            this.SelectedItem = newTabItem;
        }

        private UCTabItemWithClose[] GetChildrenAndSelf(UCTabItemWithClose obj)
        {
            // Content that is not an IView has no place in the parent tree, so such a tab has no
            // children.
            if (!(obj.Content is IView))
            {
                return new[] { obj };
            }

            // This Cast requires every item to be a UCTabItemWithClose. A tab that has already
            // left Items, as it has in TabItem_Closed, is added back here so that its view is
            // still in the tree.
            var tabitmes = this.Items.Cast<UCTabItemWithClose>().ToList();
            if (!tabitmes.Contains(obj))
            {
                tabitmes.Add(obj);
            }

            var dic = new Dictionary<IView, string>();
            var tabItemDic = new Dictionary<string, UCTabItemWithClose>();

            foreach (var item in tabitmes)
            {
                tabItemDic[item.Uid] = item;
                var key = item.Content as IView;
                if (key != null)
                {
                    // Dictionary.Add throws if the same view instance sits in two tabs.
                    // tabItemDic, in contrast, keeps the last tab for a repeated Uid.
                    dic.Add(key, item.ParentId);
                }
            }

            var root = dic.GetTree();
            var children = new List<IView>();

            root.GetChildren(obj.Uid, children);

            // The array holds the descendants first and the tab itself in the last slot. With two
            // children it has three entries, and the tab is at index 2.
            var childrenArray = new UCTabItemWithClose[children.Count + 1];

            for (int i = 0; i < children.Count; i++)
            {
                childrenArray[i] = tabItemDic[children[i].Id];
            }
            childrenArray[childrenArray.Length - 1] = obj;

            return childrenArray;
        }

        private IView[] GetParentChains(IView child, UCTabItemWithClose obj)
        {
            // A view that is no IView has no parents; the chain holds only its (null) self.
            if (child == null)
            {
                return new IView[1];
            }
            // obj is null when this is called from Save, so only the tabs currently open make up
            // the tree.
            var tabitmes = this.Items.Cast<UCTabItemWithClose>().ToList();
            if (obj != null && !tabitmes.Contains(obj))
            {
                tabitmes.Add(obj);
            }

            var dic = new Dictionary<IView, string>();
            foreach (var item in tabitmes)
            {
                var key = item.Content as IView;
                if (key != null)
                {
                    dic.Add(key, item.ParentId);
                }
            }
            // The result contains the child's own view along with its ancestors. TabItem_Closing
            // relies on the first entry being that view.
            return dic.GetTree().GetParentsAndSelf(child.Id);
        }

        private void CustomView_NotifySave(object sender, EventArgs e)
        {
            // The progress notice belongs to the nearest BaseMELLARIAUserControl, looked up as a
            // parent first, then as a child.
            var childBaseMellariaUserControl = (sender as DependencyObject).FindParentObject<BaseMELLARIAUserControl>()??(sender as DependencyObject).FindFirstVisualChild<BaseMELLARIAUserControl>();
            // The progress notice is shown on the UI thread before the save starts on a worker
            // thread, so the UI stays responsive during the save.
            childBaseMellariaUserControl?.AnimationConfig.Show();
            if (childBaseMellariaUserControl?.AnimationConfig != null)
            {
                childBaseMellariaUserControl.AnimationConfig.MsgContent = "正在保存... ...";
            }

            new Thread(() =>
            {
                try
                {
                    Save(sender);
                }
                catch (Exception ex)
                {
                    // A failing save is logged and reported to the user, and the exception does
                    // not escape the thread.
                    Logger.Exception(ex);
                    ScadaWorkbenchManager.ShowException(ex);
                }
                finally
                {
                    // The notice is hidden and focus restored through the Dispatcher because these
                    // controls belong to the UI thread, not to this worker.
                    this.Dispatcher.Invoke(() =>
                    {
                        childBaseMellariaUserControl?.AnimationConfig.Hide();
                        this.Focus();
                    });
                }
            }).Start();
        }

        private void Save(object view)
        {
            var customView = view as IView;
            if (customView != null)
            {
                IView[] customViews = null;
                // Reading Items must happen on the UI thread, and NotifySave calls Save from a
                // worker thread. On the UI thread, Dispatcher.Invoke runs the delegate directly.
                this.Dispatcher.Invoke(() => { customViews = GetParentChains(customView, null); });
                // Every view in the chain is saved, the view itself and each ancestor, in the
                // order GetParentsAndSelf returns them.
                foreach (var view1 in customViews)
                {
                    view1.Invoke("Save");
                }
                return;
            }
            view.Invoke("Save");
        }

        public bool CloseAllButThis(string id,bool directClose = false, bool isContainGateway = false)
        {
            // Works on a snapshot, so removing gateway tabs below only keeps them out of this
            // operation and leaves the control's Items unchanged.
            var items = this.Items.Cast<TabItem>().ToList();
            if (!isContainGateway)
            {
                this.Dispatcher.Invoke(() =>
                {
                    for (int i = items.Count - 1; i >= 0; i--)
                    {
                        // Tabs whose Uid starts with the gateway config prefix are neither asked
                        // about nor closed unless isContainGateway is true.
                        if (items[i].Uid.StartsWith("ZALVIRIO.SCADA.GatewayConfig"))
                        {
                            items.Remove(items[i]);
                        }
                    }
                });
            }

            // Each touch of a tab goes through Dispatcher.Invoke, so this method can be called
            // from a worker thread.
            if (!directClose)
            {
                var ucTabs = new List<UCTabItemWithClose>();
                this.Dispatcher.Invoke(() =>
                {
                    foreach (var item in items)
                    {
                        if (item.Uid != id)
                        {
                            var ucTab = item as UCTabItemWithClose;
                            if (ucTab != null && ucTab.Content != null && ucTab.ModifyFlag == Visibility.Visible)
                            {
                                ucTabs.Add(ucTab);
                            }
                        }
                    }
                });

                if (ucTabs.Count > 0)
                {
                    bool? result = false;
                    this.Dispatcher.Invoke(() =>
                    {
                        var content = ucTabs.GetMultiItemsQuestionContent(ucTab => Convert.ToString(ucTab.Header));
                        result = content.InternalAskQuestion("提示");
                    });

                    // On true the tabs are saved on the calling thread; only reading each tab's
                    // Content goes through the Dispatcher. A null answer returns false before any
                    // tab is closed, and false closes without saving.
                    if (result == true)
                    {
                        foreach (var ucTab in ucTabs)
                        {
                            object content = null;
                            this.Dispatcher.Invoke(() =>
                            {
                                content = ucTab.Content;
                            });
                            content.Invoke("Save");
                        }
                    }
                    else if (result == null)
                    {
                        return false;
                    }
                }
            }
            this.Dispatcher.Invoke(() =>
            {
                // Closes every remaining snapshot tab except id, fixed tabs included. Close(true)
                // skips the per-tab save prompt that has already been handled above.
                foreach (var item in items)
                {
                    if (item.Uid != id)
                    {
                        (item as UCTabItemWithClose)?.Close(true);
                    }
                }
            });
            return true;
        }

        public bool CloseAllBut(string id, bool directClose = false)
        {
            // Unlike CloseAllButThis, this method makes no Dispatcher calls and touches Items
            // directly, so it has to run on the UI thread.
            _closeInfoViewModel.CloseInfos.Clear();
            var items = this.Items.Cast<TabItem>().ToList();
            if (!directClose)
            {
                foreach (var item in items)
                {
                    if (item.Uid != id)
                    {
                        var ucTab = item as UCTabItemWithClose;
                        if (ucTab != null && ucTab.Content != null && ucTab.ModifyFlag == Visibility.Visible)
                        {
                            var closeInfo = new closeInfo();
                            closeInfo.Content = ucTab.Content;
                            // Every modified tab starts out checked; the user can uncheck the ones
                            // that should not be saved.
                            closeInfo.IsCheck = true;
                            closeInfo.Header = ucTab.Header.ToString();
                            _closeInfoViewModel.CloseInfos.Add(closeInfo);
                        }
                    }
                }
                if (_closeInfoViewModel.CloseInfos.Count > 0)
                {
                    SystemSaveView systemSaveView = new SystemSaveView(_closeInfoViewModel);         
                    ScadaWorkbenchManager.ShowWindow(systemSaveView.CreateWindowSetting("提示"));
                    // The result is read once ShowWindow returns. Save stores only the entries
                    // still checked; Cancel returns false and closes nothing. Any other result
                    // closes without saving.
                    if (systemSaveView.ResultString == ResultString.Save)
                    {
                        foreach (var item in _closeInfoViewModel.CloseInfos)
                        {
                            if (item.IsCheck)
                            {
                                item.Content.Invoke("Save");
                            }
                        }
                    }
                    if (systemSaveView.ResultString == ResultString.Cancel)
                    {
                        return false;
                    }
                }
                _closeInfoViewModel.CloseInfos.Clear();
            }

            foreach (var item in items)
            {
                // The ProjectView tab, the StartPage tab and the tab named by id are kept; every
                // other tab is closed directly.
                if (item.Uid != typeof(ProjectView).FullName &&
                    item.Uid != "ZALVIRIO.SCADA.UICore.Project.View.StartPage" && item.Uid != id)
                {
                    (item as UCTabItemWithClose)?.Close(true);
                }
            }
            return true;
        }

        public bool SaveAll(string projectPath)
        {
            var items = this.Items.Cast<TabItem>().ToList();
            var ucTabs = new List<UCTabItemWithClose>();
            foreach (var item in items)
            {
                var ucTab = item as UCTabItemWithClose;
                // Each tab is checked through the Dispatcher, so only tabs with content and a
                // visible modify flag are collected, even when this runs on a worker thread.
                this.Dispatcher.Invoke(() =>
                {
                    if (ucTab != null && ucTab.Content != null && ucTab.ModifyFlag == Visibility.Visible)
                    {
                        ucTabs.Add(ucTab);
                    }
                });
            }
            if (ucTabs.Count > 0)
            {
                bool? result = false;
                this.Dispatcher.Invoke(() =>
                {
                    var content = ucTabs.GetMultiItemsQuestionContent(ucTab => Convert.ToString(ucTab.Header));
                    result = content.InternalAskQuestion("提示");
                });
                // Returns false only when the prompt is cancelled. Both a save and a decline
                // return true, and nothing is closed in either case.
                if (result == true)
                {
                    foreach (var ucTab in ucTabs)
                    {
                        object content = null;
                        this.Dispatcher.Invoke(() =>
                        {
                            content = ucTab.Content;
                        });
                        content.Invoke("Save");
                    }
                }
                else if (result == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Handler for a tab's ClosedAllButThis event. It runs TabItem_Closed for each descendant
        /// of the sender, which also closes that descendant's own subtree, and leaves the sender
        /// open.
        /// </summary>
        private void CloseAllButThis(object sender, EventArgs e)
        {
            var ucTabItem = sender as UCTabItemWithClose;
            if (ucTabItem != null && ucTabItem.Content != null)
            {
                foreach (var childItem in GetChildrenAndSelf(ucTabItem))
                {
                    if (childItem != sender)
                    {
                        TabItem_Closed(childItem, e);
                    }
                }
            }
        }

        public bool HasView(string id)
        {
            return this.Items.Cast<TabItem>().Any(item => item.Uid == id);
        }

        public void ChangeHeader(string id, string newHeader)
        {
            var tabItem = this.Items.Cast<TabItem>().FirstOrDefault(item => item.Uid == id);
            if (tabItem != null)
            {
                tabItem.Header = newHeader;
            }
        }

        public int GetUid()
        {
            // Linear probe for a free number. For example, with _uidRecord at 0 and tabs with Uids
            // "0" and "1", it returns 2. The counter is not advanced past the returned value, so
            // it gives the same number again until a tab uses it.
            while (this.Items.Cast<TabItem>().Any(item => item.Uid == Convert.ToString(_uidRecord)))
            {
                _uidRecord++;
            }
            return _uidRecord;
        }

        public bool HasView(Predicate<string> idFilter)
        {
            return this.Items.Cast<TabItem>().Any(item => idFilter(item.Uid));
        }

        public string HasView(string headerName, string parentId)
        {
            // Returns the Uid of the first tab whose header text and ParentId both match, or null
            // if none does.
            return this.Items.Cast<UCTabItemWithClose>().FirstOrDefault(item => Convert.ToString(item.Header) == headerName &&
                                                                item.ParentId == parentId)?.Uid;
        }

        public void ShowView(string id)
        {
            ShowView(null, id, null);
        }

        public FrameworkElement GetView(string id)
        {
            if (string.IsNullOrWhiteSpace(id)) return null;
            // Returns null for a blank or unknown id, and also when the tab content is not a
            // FrameworkElement.
            return this.Items.Cast<TabItem>().FirstOrDefault(s => s.Uid == id)?.Content as FrameworkElement;
        }

        public string HasView(string headerName, string parentId, string key)
        {
            // Same lookup as the two-argument overload, except that Key must match as well, so
            // tabs that share a header and parent can still be told apart.
            return this.Items.Cast<UCTabItemWithClose>().FirstOrDefault(item => Convert.ToString(item.Header) == headerName &&
                                                                                item.ParentId == parentId && item.Key == key)?.Uid;
        }

        public void AddExistedView(string header, string id, FrameworkElement view, string key = null, ProjectRecord projectRecord = null)
        {
        }

        public ProjectRecord GetViewProjectRecord(string id)
        {
            return null;
        }
    }
}
