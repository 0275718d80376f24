using System.Collections.Generic;

namespace ZALVIRIO.SCADA.Database.Interfaces
{
    /// <summary>
    /// 数据库客户端：连接测试、库和表的列表（资源配置的数据库连接用它）
    /// </summary>
    public interface IDBClient
    {
        /// <summary>
        /// Opens a connection and runs a trivial query; false with the provider's message when
        /// that fails.
        /// </summary>
        bool TestConnect(out string msg);

        /// <summary>
        /// The database names the given query returns (first column), or the server's list
        /// where the client has its own statement for it.
        /// </summary>
        List<string> ShowDatabases(string sql);

        /// <summary>
        /// The table names of the database (views too with includeViews).
        /// </summary>
        List<string> ShowTables(string dbName, bool includeViews);
    }
}
