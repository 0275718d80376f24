/*
 * Reads scheduled tasks from a Sqlite database through SqlSugar, on top of the DBManager base for
 * TaskItem. Each Get overload returns the first TaskItem that matches an equipment code. Depending
 * on the overload, it also filters by one dispatch status, by either of two statuses, or by no
 * status, and by lot code when one is given. Before returning, every overload rebuilds the
 * unmapped PnlList from the PnlCodes JSON column. Start prepares the dispatch record table before
 * the base startup runs. Init and CacheInit are empty, so nothing is preloaded into memory.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataCache;
using ZALVIRIO.SCADA.DataCache.Helper;
using ZALVIRIO.SCADA.SqlSugar;
using System.Linq;
using System.Threading.Tasks;

namespace ZALVIRIO.SCADA.TaskScheduler
{
    /// <summary>
    /// 任务派发数据缓存
    /// </summary>
    public class TaskDataCache : DBManager<TaskItem>
    {
        /// <summary>
        /// Each Get opens its own database connection through DBHelper and disposes it on return,
        /// so no connection is held between calls.
        /// </summary>
        public TaskDataCache(DbConfig dbConfig) : base(dbConfig)
        {
        }

        /// <summary>
        /// 获取设备任务
        /// </summary>
        /// <param name="equipmentCode">设备号</param>
        /// <param name="dispatchStatus">派发状态</param>
        /// <returns></returns>
        public TaskItem Get(string equipmentCode, int dispatchStatus, string lotCode = null)
        {
            // The database type is fixed to Sqlite here. Only the connection details come from
            // _dbConfig.
            using (var db = new DBHelper(DbType.Sqlite, _dbConfig))
            {
                // The helper's client must be a MellariaOrmClient. With any other type, the
                // as-cast yields null and reading SqlSugarClient throws.
                SqlSugarClient s = (db.Client as MellariaOrmClient).SqlSugarClient;
                // A null or empty lotCode drops the lot filter, so a task from any lot of this
                // equipment can be returned.
                if (string.IsNullOrEmpty(lotCode))
                {
                    // With no OrderBy, Sqlite decides which of several matching rows comes first.
                    // The null check below covers the case where no row matches.
                    TaskItem item = s.Queryable<TaskItem>().Where(m => m.EquipmentCode == equipmentCode && m.DispatchStatus == dispatchStatus)
                .First();
                    if (item != null)
                    {
                        // PnlList is not a column, so it must be rebuilt from the stored JSON
                        // after every load.
                        item.PnlList = TaskItem.ConvertPnlStr(item?.PnlCodes);
                    }
                    return item;
                }
                else
                {
                    TaskItem item =  s.Queryable<TaskItem>().Where(m => m.EquipmentCode == equipmentCode && m.DispatchStatus == dispatchStatus && m.LotCode == lotCode)
                 .First();

                    if (item != null)
                    {
                        item.PnlList =
                            TaskItem.ConvertPnlStr(item.PnlCodes);
                    }
                    return item;
                }

            }
        }

        /// <summary>
        /// 获取设备任务
        /// </summary>
        /// <param name="equipmentCode">设备号</param>
        /// <param name="dispatchStatus">派发状态</param>
        /// <returns></returns>
        public TaskItem Get(string equipmentCode, int dispatchStatus, int waitStatus, string lotCode = null)
        {
            using (var db = new DBHelper(DbType.Sqlite, _dbConfig))
            {
                SqlSugarClient s = (db.Client as MellariaOrmClient).SqlSugarClient;
                if (string.IsNullOrEmpty(lotCode))
                {
                    // Either status is accepted. For example, with dispatchStatus 2 and waitStatus
                    // 1, a row whose DispatchStatus is 1 or 2 matches, and a row with a null
                    // DispatchStatus matches neither.
                    TaskItem item = s.Queryable<TaskItem>().Where(m => m.EquipmentCode == equipmentCode && (m.DispatchStatus == dispatchStatus || m.DispatchStatus == waitStatus))
                .First();
                    if (item != null)
                    {
                        item.PnlList = TaskItem.ConvertPnlStr(item?.PnlCodes);
                    }
                    return item;
                }
                else
                {
                    TaskItem item = s.Queryable<TaskItem>().Where(m => m.EquipmentCode == equipmentCode && (m.DispatchStatus == dispatchStatus || m.DispatchStatus == waitStatus) && m.LotCode == lotCode)
                 .First();

                    if (item != null)
                    {
                        item.PnlList =
                            TaskItem.ConvertPnlStr(item.PnlCodes);
                    }
                    return item;
                }

            }
        }

        /// <summary>
        /// 获取设备任务
        /// </summary>
        /// <param name="equipmentCode">设备号</param>
        /// <returns></returns>
        public TaskItem Get(string equipmentCode, string lotCode = null)
        {
            using (var db = new DBHelper(DbType.Sqlite, _dbConfig))
            {
                SqlSugarClient s = (db.Client as MellariaOrmClient).SqlSugarClient;

                if (string.IsNullOrEmpty(lotCode))
                {
                    // This overload applies no status filter, so the first task for the equipment
                    // is returned whatever its dispatch state.
                    TaskItem item = s.Queryable<TaskItem>().Where(m => m.EquipmentCode == equipmentCode)
                       .First();

                    if (item != null)
                    {
                        item.PnlList =
                            TaskItem.ConvertPnlStr(item.PnlCodes);
                    }
                    return item;
                }
                else
                {
                    TaskItem item = s.Queryable<TaskItem>().Where(m => m.EquipmentCode == equipmentCode && m.LotCode == lotCode)
                   .First();

                    if (item != null)
                    {
                        item.PnlList =
                            TaskItem.ConvertPnlStr(item.PnlCodes);
                    }
                    return item;
                }

            }
        }

        public override void Start()
        {
            // TaskItem_Record maps to the TaskDispatch_Record table. That table is handed to
            // InitTable before the base Start runs.
            InitTable<TaskItem_Record>();
            base.Start();
        }

        /// <summary>
        /// The body is empty, so the base class Init is not run.
        /// </summary>
        public override void Init()
        {

        }

        /// <summary>
        /// The body is empty, so the base CacheInit is not run and no rows are cached in memory.
        /// </summary>
        public override void CacheInit()
        {
        }
    }
}
