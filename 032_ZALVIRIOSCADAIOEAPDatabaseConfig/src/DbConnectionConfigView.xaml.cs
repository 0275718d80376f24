/*
 * Hosts the database connection dialog. The constructor binds the view to a
 * DbConnetionConfigViewModel, fills the type combo box from the DbType enum and selects the stored
 * type, or Influxdb when none is stored. The button handlers pass confirm, test and close on to
 * the view model, and CreatSetting wraps the view in a fixed-size, centered window setting.
 * SaveModel turns a failed save into a false result.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using ZALVIRIO.SCADA.IO.EAP.DataBase;
using ZALVIRIO.SCADA.IO.EAP.DatabaseConfig.ViewModel.DatabaseViewModel;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Resource;

namespace ZALVIRIO.SCADA.IO.EAP.DatabaseConfig
{
    /// <summary>
    /// DbConnectionConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class DbConnectionConfigView : BaseView
    {
        public DbConnetionConfigViewModel DbConnetionConfig { get; set; }
        public DbConnectionConfigView()
        {
        }
        /// <summary>
        /// The view model built here gives the device a new DataBaseConfig when it has no protocol
        /// config.
        /// </summary>
        public DbConnectionConfigView(BaseDevice device) : this(new DbConnetionConfigViewModel(device))
        {
        }

        public DbConnectionConfigView(DbConnetionConfigViewModel viewModel)
        {
            InitializeComponent();
            this.DbConnetionConfig = viewModel;
            this.ViewModel = viewModel;
            this.DataContext = this.DbConnetionConfig;
            // Lists every DbType value, so a value added to the enum shows up in the combo box
            // with no change here.
            cbDbType.ItemsSource = Enum.GetValues(typeof(DbType));
            string dbType = (this.DbConnetionConfig.Model as ConnectionStrResource).DbType;
            if (!string.IsNullOrEmpty(dbType))
            {
                // Enum.Parse throws on a stored name that is not a DbType member, and that
                // exception leaves the constructor.
                DbType type = (DbType)Enum.Parse(typeof(DbType), dbType);
                // Assigning runs the view model's setter, which rebuilds the per-type sub-view and
                // sets IsModify even when the type has not changed.
                this.DbConnetionConfig.SelectedDbType = type;
            }
            else
            {
                this.DbConnetionConfig.SelectedDbType = DbType.Influxdb;
            }

        }
        private void ConfirmClick(object sender, RoutedEventArgs e)
        {
            this.DbConnetionConfig.SaveModel();
        }
        /// <summary>
        /// 创建窗体配置参数
        /// </summary>
        public MellariaWindowSetting CreatSetting()
        {
            MellariaWindowSetting windowSetting = new MellariaWindowSetting
            {
                MinWidth = 400,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                Title = "数据库连接配置",
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                Content = this,
            };
            return windowSetting;
        }



        private void TestClick(object sender, RoutedEventArgs e)
        {
            // Sqlite is the only type that may be tested without a database name; every other type
            // needs DbName on the sub-view's model.
            if (DbConnetionConfig.SelectedDbType!=DbType.Sqlite && string.IsNullOrEmpty((DbConnetionConfig.DbBaseView.ViewModel as DatabaseConfigBase).DbName))
            {
                MessageBox.Show("请选择数据库");
                return;
            }
            if ((this.DbConnetionConfig) != null)
            {
                try
                {
                    (this.DbConnetionConfig).TestConnect();
                }
                catch (Exception ex)
                {
                    string msg = ex.Message;
                    // Adds the message of each inner exception on its own line, so the cause of a
                    // wrapped failure is shown. For example, an outer "A" wrapping "B" shows "A",
                    // a newline, then "B".
                    while (ex.InnerException!=null)
                    {
                        ex = ex.InnerException;
                        msg += Environment.NewLine + ex.Message;
                    }
                    ScadaWorkbenchManager.ShowMessage(msg, null);
                }
                
            }
            
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.DbConnetionConfig.Exit();
        }
        /// <summary>
        /// Any exception from the view model's save is dropped and reported only as false.
        /// </summary>
        public override bool SaveModel()
        {
            bool result = true;
            try
            {
                this.DbConnetionConfig.SaveModel();
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

    }
}
