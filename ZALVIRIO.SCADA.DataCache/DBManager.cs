using ZALVIRIO.SCADA.DataCache.Helper;
using ZALVIRIO.SCADA.Helper.Utility;
using ZALVIRIO.SCADA.SqlSugar;

namespace ZALVIRIO.SCADA.DataCache
{
    /// <summary>
    /// 数据缓存管理: keeps the rows of T in the database that the DbConfig names.
    /// </summary>
    /// <typeparam name="T">the entity stored</typeparam>
    public abstract class DBManager<T> where T : class, new()
    {
        protected IDbConfig _dbConfig;

        /// <summary>
        /// 数据库帮助类, shared by all calls; each call takes its own client from it. The DbConfig
        /// names a SQLite file (ServerName is its path), as the EAP module hands it to its task manager.
        /// </summary>
        public DBHelper dBHelper;

        protected DBManager(IDbConfig dbConfig)
        {
            _dbConfig = dbConfig;
            dBHelper = new DBHelper(DbType.Sqlite, dbConfig);
        }

        /// <summary>
        /// 启动: creates the table of T when missing, then runs Init and CacheInit.
        /// </summary>
        public virtual void Start()
        {
            InitTable<T>();
            Init();
            CacheInit();
        }

        /// <summary>
        /// 启动时加载 (a subclass's startup load)
        /// </summary>
        public virtual void Init()
        {
        }

        /// <summary>
        /// 缓存初始化 (a subclass's cache fill)
        /// </summary>
        public virtual void CacheInit()
        {
        }

        public void Stop()
        {
            dBHelper.Dispose();
        }

        /// <summary>
        /// 更新, by primary key; true when a row was changed.
        /// </summary>
        public bool Update(T item)
        {
            using (var client = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                return client.Updateable(item).ExecuteCommand() > 0;
            }
        }

        /// <summary>
        /// 删除, by primary key; true when a row was deleted.
        /// </summary>
        public bool Delete(T item)
        {
            using (var client = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                return client.Deleteable(item).ExecuteCommand() > 0;
            }
        }

        /// <summary>
        /// 建表 when missing.
        /// </summary>
        protected void InitTable<T2>() where T2 : class, new()
        {
            using (var client = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                client.CodeFirst.InitTables<T2>();
            }
        }
    }
}
