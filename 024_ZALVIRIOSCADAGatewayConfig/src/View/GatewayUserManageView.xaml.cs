/*
 * Shows gateway users in a data grid and lets the operator add, delete and reset them. The
 * constructor adds the permission and user-level columns to the grid in code. It binds the view
 * model and hands it this view's Dispatcher, then starts ReloadUser on a background task. Each
 * button handler asks for confirmation or input through ScadaWorkbenchManager before it calls the
 * matching view-model method.
 */
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// GatewayUserManageView.xaml 的交互逻辑
    /// </summary>
    public partial class GatewayUserManageView : ZALVIRIO.SCADA.UICommon.Controls.BaseMELLARIAUserControl
    {
        private GatewayUserManageViewModel ViewModel { get; set; }

        public GatewayUserManageView()
        {
            InitializeComponent();
          
        }

        public GatewayUserManageView(GatewayUserManageViewModel viewModel):this()
        {
            // The grid must already have at least one column from XAML, because Insert(1) needs an
            // index no greater than the column count; the two inserts place these columns second
            // and third.
            var col_permissions = new DataGridColTextDialog("权限", "AllPermissionsName", "ChoosePermissionsUiCommand", "DeletePermissionsUiCommand")
            {
                MinWidth = 150,
                MaxWidth = 400
            };
            var col_userlevel = new DataGridColComboBox("用户等级", "UserLevelIndex", "UserLevelDic", "UserLevel") { MinWidth = 100 };

            dg_users.Columns.Insert(1, col_permissions.CreateColumn());
            dg_users.Columns.Insert(2, col_userlevel.CreateColumn());
            
            ViewModel = viewModel;
            DataContext = viewModel;
            // The Dispatcher is set before the reload task starts, so the view model already has
            // it when ReloadUser runs.
            this.ViewModel.Dispatcher = Dispatcher;
            // ReloadUser runs on a thread-pool task, so the constructor returns without waiting,
            // and any exception thrown there is not seen here.
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                viewModel.ReloadUser();
            });
        }

        public virtual void dataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // GetIndex is zero-based, so row headers count from 1.
            int Index = e.Row.GetIndex() + 1;
            dg_users.RowHeaderWidth = SetHeaderWidth(Index);
            e.Row.Header = Index;
        }

        private int SetHeaderWidth(int index)
        {
            // For example, index 42 has 2 digits and gets 30 + 10 = 40; index 1000000 has 7 digits
            // and gets 35 + 35 = 70.
            int length = index.ToString().Length;
            if (length < 7)
                return 30 + length * 5;
            else
                return 35 + length * 5;
        }

       


        private void Bt_Del_Click(object sender, RoutedEventArgs e)
        {
            // If nothing is selected, or the selection is not a GatewayUserViewModel, the user
            // gets a message instead.
            GatewayUserViewModel user = dg_users.SelectedItem as GatewayUserViewModel;
            if (user != null)
            {
                if (ScadaWorkbenchManager.AskQuestion(user.Name + "将被删除"))
                {
                    this.ViewModel.DeleteUser(user);
                }
            }
            else
            {
                ScadaWorkbenchManager.ShowMessage("请选择需要删除的用户");
            }
        }

        private void Bt_Add_Click(object sender, RoutedEventArgs e)
        {
            GatewayUserViewModel user = new GatewayUserViewModel();
            bool? ret = ScadaWorkbenchManager.ShowWindow(new MellariaWindowSetting
            {
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                Title = "添加用户",
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = new FrmAddUser(user)
            });
            // ShowWindow returns a nullable bool, so false and null both discard the new user.
            if (ret == true)
            {
                this.ViewModel.AddUser(user);
            }
        }

        private void Bt_Rest_Click(object sender, RoutedEventArgs e)
        {
            GatewayUserViewModel user = dg_users.SelectedItem as GatewayUserViewModel;
            if (user != null)
            {
                if (ScadaWorkbenchManager.AskQuestion(user.Name + "密码将被重置为123456"))
                {
                    // This password literal must match the one shown in the confirmation text
                    // above.
                    this.ViewModel.ResetUser(user, "123456");
                }
            }
            else
            {
                ScadaWorkbenchManager.ShowMessage("请选择需要重置的用户");
            }
        }
    }
}
