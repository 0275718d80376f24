/*
 * Hosts the resource server configuration screen. Init looks up this module's data object, and
 * SetData builds the view model for a ResourceServer on a worker thread, then adds the tree and
 * sets DataContext on the UI thread. Selecting a tree node swaps the right-hand area for a
 * CustomDataGridView built for that node's collection type, and moves the SaveClick subscription
 * onto the new grid. For email resources a toolbar button sends one test mail per selected row,
 * each on its own task, while CheckFinish polls the rows' TestCompleted flags on another thread
 * and re-enables the grid once all are set. Saving goes to NotifySave subscribers if there are
 * any, otherwise to Save.
 */
#region using

using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Notification.Email;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.ResourceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.Workbench;
using CustomTreeView = ZALVIRIO.SCADA.UICommon.View.CustomTreeView;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

#endregion using

namespace ZALVIRIO.SCADA.ResourceConfig.View
{
    /// <summary>
    /// ResourceConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class ResourceConfigView : BaseMELLARIAUserControl, IView, IUIModule
    {
        /// <summary>
        /// Passed with Id and DisplayName to GetModuleDataObject to find the data object for this
        /// module.
        /// </summary>
        internal const string ModuleName = "ResourceServer";
        /// <summary>
        /// _checkThread holds the polling thread most recently started by CheckFinish; Close aborts
        /// whichever of these fields is set.
        /// </summary>
        private Thread _checkThread, _sendEmailThread;

        /// <summary>
        /// 序列化ID字符串
        /// </summary>
        public string Id { get; set; } = "ZALVIRIO.SCADA.ResourceConfig.ResourceConfigView,ZALVIRIO.SCADA.ResourceConfig.dll";

        /// <summary>
        /// Assigned on the worker thread in SetData and null until loading succeeds, which is why
        /// Save checks it.
        /// </summary>
        public ResourceServerViewModel ViewModel { get; set; }

        /// <summary>
        /// 树结构视图
        /// </summary>
        public CustomTreeView CustomTreeView { get; set; }

        /// <summary>
        /// 编辑表格视图
        /// </summary>
        public CustomDataGridView ContactDataGridView { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ResourceConfigView()
        {
            InitializeComponent();
        }

        #region IUIModule

        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// 通知保存事件
        /// </summary>
        public event EventHandler NotifySave;

        /// <summary>
        /// 关闭界面
        /// </summary>
        public void Close() {
            try
            {
                // Any exception raised while aborting is swallowed by the empty catch, so Close
                // itself never throws.
                _checkThread?.Abort();
                _sendEmailThread?.Abort();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 界面初始化
        /// </summary>
        /// <param name="paramers">界面加载传入的参数</param>
        public void Init(params object[] paramers)
        {
            // A null result means there is no data object, so SetData is skipped and the view
            // stays empty.
            object moduleData = ScadaWorkbenchExtension.GetModuleDataObject(Id, DisplayName, ModuleName, paramers);
            if (moduleData != null) {
                SetData(moduleData);
            }
        } 
        #endregion IUIModule

        /// <summary>
        /// 加载界面
        /// </summary>
        /// <param name="resourceServerObj">资源配置信息</param>
        private void SetData(object resourceServerObj)
        {
            // Objects of any other type are ignored, so no loading animation is shown and nothing
            // is built.
            if (resourceServerObj is ResourceServer resourceServer)
            {
                AnimationConfig.Show();
                AnimationConfig.MsgContent = "正在加载中...";
                // The view model is built off the UI thread so the loading animation keeps
                // running; the controls are then created through Dispatcher.Invoke because WPF
                // elements may only be touched on the UI thread.
                new Thread(() => {
                    try
                    {
                        ViewModel = new ResourceServerViewModel(resourceServer);
                        Dispatcher.Invoke(() => {
                            try
                            {
                                CustomTreeView = new CustomTreeView(ViewModel.CustomTreeViewModel);
                                // This handler decides what the right-hand grid shows for each
                                // tree selection.
                                CustomTreeView.TreeViewSelectedItemChangeHandler += TreeViewChangeSelectedItem;
                                tree.Children.Add(CustomTreeView);
                                this.DataContext = ViewModel;
                            }
                            catch (Exception ex)
                            {
                                // UI-side failures are only logged here, while failures while
                                // constructing the view model reach the outer catch and are shown
                                // to the user through ShowException.
                                Logger.Exception(ex);
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        ScadaWorkbenchManager.ShowException(ex, null);
                        Logger.Error($"{ex.ToString()}");
                    }
                    finally
                    {
                        // The finally block hides the animation whether the load succeeded or
                        // failed, and it does so on the UI thread that owns the control.
                        Dispatcher.Invoke(()=> { AnimationConfig.Hide(); });
                    }
                }).Start();
            }
        }

        /// <summary>
        /// 树结构选择子结构显示
        /// </summary>
        /// <param name="obj"></param>
        private void TreeViewChangeSelectedItem(Object obj)
        {
            // A null selection leaves the current grid and its save subscription unchanged.
            if (obj == null)
            {
                return;
            }

            // This is a direct cast, so any selected object that is not a TreeNodeViewModel throws
            // InvalidCastException.
            var treeNodeViewModel = (TreeNodeViewModel)obj;
            if (ContactDataGridView != null)
            {
                // Detaching from the previous grid first keeps SaveClick attached to at most one
                // grid, the one built in this call.
                ContactDataGridView.SaveButtonClick -= SaveClick;
            }

            //关联人
            if (treeNodeViewModel.DataCollection is ContactsViewModel contactsModel)
            {
                // Each branch follows the same pattern: it builds a grid over the collection,
                // generates columns from the row view-model type given to CreateCol, hooks up
                // saving, replaces the grid's only child and binds the collection.
                ContactDataGridView = new CustomDataGridView(contactsModel);
                ContactDataGridView.CreateCol<ContactViewModel>();
                ContactDataGridView.SaveButtonClick += SaveClick;
                grid.Children.Clear();
                grid.Children.Add(ContactDataGridView);
                ContactDataGridView.SetDataContext(contactsModel);
                return;
            }

            //邮箱资源
            if (treeNodeViewModel.DataCollection is EmailResItems emailResItems)
            {
                ContactDataGridView = new CustomDataGridView(emailResItems);
                ContactDataGridView.CreateCol<EamilResItem>();
                ContactDataGridView.SaveButtonClick += SaveClick;
                grid.Children.Clear();
                grid.Children.Add(ContactDataGridView);
                ContactDataGridView.SetDataContext(emailResItems);
                // The test button is added only for email resources; Cantest decides when it is
                // enabled and Test runs on click.
                ContactDataGridView.AddToolbarButton(new UICommand(Test, Cantest, null,"测试") { IconType = IconType.Test });

                return;
            }
            //短信资源
            if (treeNodeViewModel.DataCollection is SMSResItems sMSResItems)
            {
                ContactDataGridView = new CustomDataGridView(sMSResItems);
                ContactDataGridView.CreateCol<SMSResItem>();
                ContactDataGridView.SaveButtonClick += SaveClick;
                grid.Children.Clear();
                grid.Children.Add(ContactDataGridView);
                ContactDataGridView.SetDataContext(sMSResItems);
                // Enabled under the same rule as the email button, through Cantest.
                ContactDataGridView.AddToolbarButton(new UICommand(SMSTest, Cantest, null, "测试") { IconType = IconType.Test });
                return;
            }
            //数据库
            if (treeNodeViewModel.DataCollection is ConnectStrItemsViewModel connectStrItems)
            {
                ContactDataGridView = new CustomDataGridView(connectStrItems);
                ContactDataGridView.CreateCol<ConnectStrItemViewModel>();
                ContactDataGridView.SaveButtonClick += SaveClick;
                grid.Children.Clear();
                grid.Children.Add(ContactDataGridView);
                ContactDataGridView.SetDataContext(connectStrItems);
                return;
            }

            // If no branch matches, the ContactDataGridView field still refers to the previous
            // grid, which stays displayed but no longer raises SaveClick.
            if (treeNodeViewModel.DataCollection is MesResourceItemsViewModel mesResourceItems)
            {
                ContactDataGridView = new CustomDataGridView(mesResourceItems);
                ContactDataGridView.CreateCol<MesResourceBaseItemViewModel>();
                ContactDataGridView.SaveButtonClick += SaveClick;
                grid.Children.Clear();
                grid.Children.Add(ContactDataGridView);
                ContactDataGridView.SetDataContext(mesResourceItems);
            }

        }

        /// <summary>
        /// 短信测试
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object SMSTest(Object[] paremeters)
        {
            return null;
        }
        /// <summary>
        /// 判断能否测试
        /// </summary>
        /// <returns></returns>
        private bool Cantest()
        {
            // Reads whichever grid is currently displayed, and is true only when it has rows and a
            // selected row.
            return ContactDataGridView.ViewModel.ChildViewModels.Count != 0 &&
                ContactDataGridView.ViewModel.SelectedRow != null;
        }

        /// <summary>
        /// 连接测试
        /// </summary>
        /// <param name="paremeters"></param>
        /// <returns></returns>
        private object ConnectTest(Object[] paremeters)
        {
            return null;
        }

        /// <summary>
        /// 邮箱测试
        /// </summary>
        /// <param name="paramers"></param>
        private object Test(Object[] paramers)
        {
            // CheckFinish must run before any task starts, because it resets TestCompleted to
            // false on the selected rows; running it afterwards could overwrite a fast task's
            // true.
            GridView.IsEnabled = false;
            CheckFinish();
            //新开线程测试
            foreach (EamilResItem iitem in ContactDataGridView.DataGrid.SelectedItems)
            {
                // Rows already holding the success text or the parameter-error text are not
                // resent; they are only flagged complete so the poller can finish.
                if (iitem.Tested == "测试成功" || iitem.Tested == "参数错误")
                {
                    iitem.TestCompleted = true;
                    continue;
                }
                // A row with an empty Ip, UserName or Password gets the parameter-error status and
                // no mail is sent.
                if (string.IsNullOrEmpty(iitem.Ip) || string.IsNullOrEmpty(iitem.UserName) || string.IsNullOrEmpty(iitem.Password))
                {
                    iitem.Tested = "参数错误";
                    iitem.TestCompleted = true;
                    continue;
                }
                try
                {
                    // Each row is sent on its own task, using the row's credentials, host, port,
                    // SSL flag and timeout, so a slow server does not block the other rows.
                    Task task = new Task(() => {
                        bool reslut = EmailHelper.SendEmail(
                        iitem.UserName,
                        iitem.Password,
                        iitem.Ip,
                        iitem.Port,
                        iitem.EnableSSL,
                        iitem.Name + "EmailTest",
                        iitem.Name + "EmailTest",
                        iitem.UserName,
                        "",
                        "",
                        iitem.Timeout);
                        // The result is written back on the UI thread, and setting TestCompleted
                        // here is what lets the poller finish.
                        Dispatcher.Invoke(() => {
                            iitem.Tested = reslut ? "测试成功" : "测试失败";
                            iitem.TestCompleted = true;
                        });
                    });
                    task.Start();
                }
                catch (Exception ex)
                {
                    // Only errors from creating or starting the task reach this catch, and the row
                    // is then marked as failed.
                    Logger.Trace(ex.Message);
                    Dispatcher.Invoke(() => {
                        iitem.Tested = "测试失败";
                    });
                    continue;
                }
            }
            return null;
        }

        /// <summary>
        /// 检查测试结束
        /// </summary>
        private void CheckFinish()
        {
            // The reset loop and the polling thread both iterate this same SelectedItems list.
            IList selectRows = ContactDataGridView.DataGrid.SelectedItems;
            foreach (var item in selectRows)
            {
                (item as EamilResItem).TestCompleted = false;
            }
            _checkThread = new Thread(() => {
                bool flag = true;
                // Polls every millisecond until every selected row has TestCompleted set. For
                // example, with three rows selected and two finished, it keeps looping until the
                // third task sets its flag, then re-enables the grid and exits.
                while (flag)
                {
                    bool isFinish = true;
                    foreach (var item in selectRows)
                    {
                        if (!(item as EamilResItem).TestCompleted)
                        {
                            isFinish = false;
                            break;
                        }
                    }
                    if (isFinish)
                    {
                        Dispatcher.Invoke(() => {
                            GridView.IsEnabled = true;
                        });
                        flag = false;
                    }
                    Thread.Sleep(1);
                }
            });
            // Each call replaces the field with a new thread, so Close aborts only the latest one.
            _checkThread.Start();
        }

        /// <summary>
        /// 保存按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SaveClick(object sender, RoutedEventArgs e)
        {
            // With no NotifySave subscriber the view saves itself; otherwise the host receives
            // this view as the sender and decides what to save.
            if (NotifySave == null)
            {
                Save();
            }
            else
            {
                NotifySave(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 全部保存事件
        /// </summary>
        public void Save()
        {
            // ViewModel stays null until SetData's worker finishes, so a save requested earlier
            // only logs.
            if (ViewModel != null)
            {
                try
                {
                    // Any exception from SaveModel is passed on to the caller, such as SaveClick.
                    ViewModel.SaveModel();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else
            {
                Logger.Info("ViewModel为null");
            }
        }
    }
}
