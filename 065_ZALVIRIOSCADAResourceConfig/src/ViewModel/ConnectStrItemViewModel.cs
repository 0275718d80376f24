/*
 * Represents one connection-string resource as an editable data-grid row. The constructor stores
 * the ConnectionStrResource as Model, and LoadModel copies its name, description and connection
 * config into the row. LoadModel then builds a read-only summary text for the grid. The summary
 * cell's button runs ConnectionCommand, which opens the database connection dialog; if the dialog
 * returns true, the dialog's model replaces this row's Model and the summary is rebuilt. SaveModel
 * writes the name and description back into Model, and names are checked against sibling rows of
 * the parent ConnectStrItemsViewModel.
 */
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Resource.Helper;
using ZALVIRIO.SCADA.ResourceConfig.View;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    /// <summary>
    /// 连接字符串单条数据ViewModel
    /// </summary>
    public class ConnectStrItemViewModel : BaseCustomDataGridRow
    {
        /// <summary>
        /// 连接配置命令
        /// </summary>
        public UICommand ConnectionCommand { get; set; }

        /// <summary>
        /// Config
        /// </summary>
        public CustConfig Config { get; set; }
        /// <summary>
        /// ConnectionStrResource
        /// </summary>
        public ConnectionStrResource  ConnectionStrResource { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ConnectStrItemViewModel(ConnectionStrResource connectionStrResource)
        {
            // A null argument is replaced with an empty resource, so Model is set to a
            // ConnectionStrResource before LoadModel runs.
            if (connectionStrResource == null)
            {
                connectionStrResource = new ConnectionStrResource();
            }

            // The command is created before loading so that the grid column, which names
            // ConnectionCommand as its button command, can find it; the delegate ignores its
            // parameters.
            ConnectionCommand = new UICommand(new DelegateCommand(ConnectionConfig), null, null, string.Empty);

            Model = connectionStrResource;
            LoadModel();
        }

        public override void LoadModel()
        {
            if (Model == null)
            {
                return;
            }

            var connectResource = Model as ConnectionStrResource;
            Config = connectResource.ConnectionConfig;
            // Name goes through the uniqueness check, so a null or empty name from the resource is
            // rejected and the row keeps its current name.
            Name = connectResource.Name;
            Description = connectResource.Description;

            // The summary is rebuilt through the ConnectionConfigStr setter, which raises change
            // notification and sets IsModify whenever the text differs from the previous value,
            // including the first build during loading.
            GetConnectionConfigStr(connectResource);
        }

        public override void SaveModel()
        {
            var connectStrResource = Model as ConnectionStrResource;
            if (connectStrResource == null)
            {
                Logger.Info("Model is Null");
                return;
            }

            try
            {
                // The connection config is copied only when the ConnectionStrResource property
                // holds one; otherwise Model keeps its own config, which the dialog path replaces
                // by swapping the whole Model.
                if (ConnectionStrResource?.ConnectionConfig != null)
                {
                    connectStrResource.ConnectionConfig = ConnectionStrResource.ConnectionConfig;
                }
                connectStrResource.Name = Name;
                connectStrResource.Description = Description;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        #region 属性列
        /// <summary>
        /// 名称
        /// </summary>

        [CustomDatagridCol(ColumnType.Text, "名称", "Name")]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // A rejected value leaves the old name in place. For example, with rows
                // ConnectionStr1 and ConnectionStr2, typing ConnectionStr1 into the second row
                // keeps ConnectionStr2.
                base.Name = IsUnique(value) ? value : base.Name;
            }
        }

        /// <summary>
        /// Backing field for the display-only summary; it is rebuilt from the model and is not
        /// written back by SaveModel.
        /// </summary>
        string _connetionStr;
        /// <summary>
        /// 连接配置
        /// </summary>
        [CustomDatagridCol(ColumnType.ButtonAddDialog, "数据库连接配置", "ConnectionConfigStr", DataGridColTextDialogEditable = false, ChooseButtonCommand = "ConnectionCommand", MinWidth = 200, HideDeleteButton = true)]
        public string ConnectionConfigStr
        {
            get { return _connetionStr; }
            set
            {
                if (value != _connetionStr)
                {
                    _connetionStr = value;
                    OnPropertyChanged("ConnectionConfigStr");
                    IsModify = true;
                }
            }
        }

        private string _description;
        /// <summary>
        /// 描述
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "描述", "Description", MinWidth = 150)]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                    IsModify = true;
                }
            }
        }
        #endregion 属性列

        /// <summary>
        /// 连接选项配置
        /// </summary>
        private object ConnectionConfig(object[] paremeters)
        {
            ConnectionStrResource model = Model as ConnectionStrResource;
            if (model == null)
            {
                // Without a resource Model, the dialog edits a new empty resource, which becomes
                // Model if the dialog is confirmed.
                model = new ConnectionStrResource();
            }
            DbConnectionConfigView  view = new DbConnectionConfigView(new DbConnetionConfigViewModel(model));
            if (ScadaWindowManager.ShowWindow(view.CreatSetting()).Value)
            {
                // The row adopts the dialog view model's Model object instead of copying fields
                // into the old one. The parent collection's SaveModel then gathers whatever object
                // each row holds.
                Model = view.DbConnetionConfig.Model;
                IsModify = true;
                GetConnectionConfigStr(Model as ConnectionStrResource);
            }
            return null;
        }

        /// <summary>
        /// 通过Model初始化数据库连接配置字符串显示
        /// </summary>
        private void GetConnectionConfigStr(ConnectionStrResource connectionStrResource)
        {
            try
            {
                // Parts are appended in a fixed order (type, server name, database name, table
                // name), each followed by a semicolon and skipped when empty. Example: type MySql,
                // server srv01, database plant and no table give "MySql;srv01;plant;".
                ConnectionConfigStr = string.Empty;

                if (!string.IsNullOrEmpty(connectionStrResource.DbType))
                {
                    ConnectionConfigStr += $"{connectionStrResource.DbType};";
                }

                if (connectionStrResource.ConnectionConfig != null)
                {
                    if (!string.IsNullOrEmpty(connectionStrResource.ConnectionConfig.ServerName))
                    {
                        ConnectionConfigStr += $"{connectionStrResource.ConnectionConfig.ServerName};";
                    }
                    if (!string.IsNullOrEmpty(connectionStrResource.ConnectionConfig.DatabaseName))
                    {
                        ConnectionConfigStr += $"{connectionStrResource.ConnectionConfig.DatabaseName};";
                    }
                }
                if (!string.IsNullOrEmpty(connectionStrResource.TableName))
                {
                    ConnectionConfigStr += $"{connectionStrResource.TableName};";
                }

            }
            catch (Exception)
            {
            }
        }

/// <summary>
        /// 检查命名是否唯一
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsUnique(string value)
        {
            // The loop compares against every child, including this row, and casts each one to
            // ConnectStrItemViewModel. Without a ConnectStrItemsViewModel parent, any non-empty
            // name passes.
            if (string.IsNullOrEmpty(value)) return false;
            ConnectStrItemsViewModel parent = Parent as ConnectStrItemsViewModel;
            if (parent == null) return true;
            foreach (BaseViewModel viewcol in parent.ChildViewModels)
            {
                if ((viewcol as ConnectStrItemViewModel).Name == value)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
