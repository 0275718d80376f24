/*
 * Groups the database connection resources. Each connection names the client and config types of
 * its provider in "Type,Assembly.dll" text, which DatabaseHelper uses to create a client. It also
 * carries a connection config, a login mode and a table name.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Database;

namespace ZALVIRIO.SCADA.Resource
{
    /// <summary>
    /// 数据库连接资源组
    /// </summary>
    public class ConnectionStrResourceGroup : BaseResource, IObjCollection
    {
        private ObjectCollection<ConnectionStrResourceGroup, ConnectionStrResource> _connectionStrs;

        public ObjectCollection<ConnectionStrResourceGroup, ConnectionStrResource> ConnectionStrs
        {
            // Created on first read with the group as owner.
            get => _connectionStrs ?? (_connectionStrs = new ObjectCollection<ConnectionStrResourceGroup, ConnectionStrResource>(this));
            set => _connectionStrs = value;
        }

        public List<IBaseObject> GetValues()
        {
            // Returns a new list, so changing it leaves the group unchanged.
            return ConnectionStrs.Cast<IBaseObject>().ToList();
        }

        public bool IsUniqueName(string name, IObjCollection parent)
        {
            // The parent argument is ignored; only connection names in this group count.
            return ConnectionStrs[name] == null;
        }
    }

    /// <summary>
    /// 数据库连接的提供方："类型全名,程序集.dll"
    /// </summary>
    public class ConnectionStrBase : BaseResource
    {
        /// <summary>
        /// 数据库类型名（Sqlite、MySql、SqlServer、Oracle、Influxdb）
        /// </summary>
        public string DbType { get; set; }

        /// <summary>
        /// 客户端类型，其构造函数接收连接配置（ConfigProviderString 的类型）
        /// </summary>
        public string ClientProviderString { get; set; }

        /// <summary>
        /// 连接配置类型
        /// </summary>
        public string ConfigProviderString { get; set; }

        public string LogProviderString { get; set; }
    }

    /// <summary>
    /// 数据库连接资源：连接配置（密码 DES 加密保存）、登录方式和表名
    /// </summary>
    public class ConnectionStrResource : ConnectionStrBase
    {
        public CustConfig ConnectionConfig { get; set; }

        public LoginMode LoginMode { get; set; }

        public string TableName { get; set; }
    }
}
