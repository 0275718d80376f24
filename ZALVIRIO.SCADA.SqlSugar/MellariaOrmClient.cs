namespace ZALVIRIO.SCADA.SqlSugar
{
    /// <summary>
    /// 数据库客户端: holds the connection config and hands out a new SqlSugarClient on each read
    /// of SqlSugarClient, so every caller may dispose the one it got.
    /// </summary>
    public class MellariaOrmClient
    {
        public MellariaOrmClient(ConnectionConfig config)
        {
            Config = config;
        }

        public ConnectionConfig Config { get; }

        public SqlSugarClient SqlSugarClient => new SqlSugarClient(Config);
    }
}
