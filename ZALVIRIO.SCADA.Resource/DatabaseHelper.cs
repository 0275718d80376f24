/*
 * Creates a database client by reflection from a connection resource's provider text, then tests
 * the connection and lists databases and tables through it. Errors while creating the client are
 * logged and return null, and TestConnect and GetDatabases accept that null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database.Interfaces;

namespace ZALVIRIO.SCADA.Resource
{
    /// <summary>
    /// 数据库功能辅助类：按连接资源的提供方创建客户端，测试连接，列出库和表
    /// </summary>
    public class DatabaseHelper
    {
        /// <summary>
        /// Creates the client type that ClientProviderString names ("Type,Assembly.dll") with the
        /// connection config as its constructor argument; null when it cannot be created.
        /// </summary>
        public IDBClient CreateDBClient(ConnectionStrBase connectionStr, object config)
        {
            try
            {
                var parts = connectionStr.ClientProviderString.Split(',');
                // The assembly part loses its extension: "A.B.Client,A.B.dll" becomes "A.B.Client,
                // A.B". An unknown type throws, as do a missing comma or a null resource, and the
                // catch below turns each into a logged null.
                var type = Type.GetType(parts[0].Trim() + ", " + Path.GetFileNameWithoutExtension(parts[1].Trim()), true);
                // The config object is passed to the matching constructor; a type that is not an
                // IDBClient yields null without throwing.
                return Activator.CreateInstance(type, config) as IDBClient;
            }
            catch (Exception ex)
            {
                Logger.Error("创建数据库客户端失败:" + connectionStr?.ClientProviderString + "," + ex.Message);
                return null;
            }
        }

        public bool TestConnect(IDBClient client, out string message)
        {
            if (client == null)
            {
                message = "数据库客户端为空";
                return false;
            }
            return client.TestConnect(out message);
        }

        public List<string> GetDatabases(IDBClient client)
        {
            // A null client, or a null list from it, gives an empty list.
            return client?.ShowDatabases(null) ?? new List<string>();
        }

        public List<string> GetTableList(IDBClient client, string dbName)
        {
            return client.ShowTables(dbName, false);
        }
    }
}
