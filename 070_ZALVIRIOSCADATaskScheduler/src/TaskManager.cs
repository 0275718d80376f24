/*
 * Keeps per-equipment production tasks in a database-backed cache and hands them to equipment on
 * request. AddTaskList writes task lists from the virtual GetEntity methods into the TaskItem
 * table and a TaskItem_Record history table; lookups read them back through TaskDataCache or
 * direct SqlSugar queries. _equipLotCache remembers, per equipment code, the lot last pulled or
 * added, so later calls that omit the lot code act on that lot. Status changes are written both to
 * the cache and to the newest history record.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;

using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataCache;
using ZALVIRIO.SCADA.Helper.Utility;
using ZALVIRIO.SCADA.SqlSugar;
using ZALVIRIO.SCADA.TaskScheduler.Helper;
using ZALVIRIO.SCADA.TaskScheduler.Models;

namespace ZALVIRIO.SCADA.TaskScheduler
{
    /// <summary>
    /// 任务管理器
    /// </summary>
    public class TaskManager : IDisposable
    {
        /// <summary>
        /// Set by Init during construction, so it exists before Start is called, and Start and Stop
        /// forward to it.
        /// </summary>
        public TaskDataCache DataCache { get; private set; }

        public void Start()
        {
            DataCache.Start();
        }

        public void Stop()
        {
            // The null-conditional lets Stop run even if the data cache was never created.
            DataCache?.Stop();
        }

        public ConcurrentDictionary<string, TaskCollection> ExcuteCache = new ConcurrentDictionary<string, TaskCollection>();
        TaskCache taskCache;
        CacheManager<TaskItem> cacheManager = new CacheManager<TaskItem>();
        /// <summary>
        /// Maps an equipment code to the lot code last pulled or added for it. GetCacheLotCode
        /// reads it when a caller gives no lot.
        /// </summary>
        ConcurrentDictionary<string, string> _equipLotCache = new ConcurrentDictionary<string, string>();
        DbConfig _dbconfig;
        /// <summary>
        /// 任务管理器
        /// </summary>
        /// <param name="dbConfig">数据库配置</param>
        public TaskManager(DbConfig dbConfig)
        {
            // The config must be stored before Init, which passes it to TaskDataCache.
            _dbconfig = dbConfig;
            Init();
        }

        /// <summary>
        /// EAP工单请求，可能多个工单缓存
        /// </summary>
        /// <param name="equipmentCode"></param>
        /// <param name="timeOut">超时时间（毫秒）</param>
        /// <returns></returns>
        public TaskItem EapCallTask(string equipmentCode, int timeOut = 500)
        {
            // Drops the remembered lot first, so the lookup below falls back to an empty lot code
            // instead of the previous lot.
            if (_equipLotCache.ContainsKey(equipmentCode))
            {
                _equipLotCache.TryRemove(equipmentCode, out string k);
            }

            TaskItem taskItem = GetWaitCacheItem(equipmentCode);
            if (taskItem == null)//注意扫描二维码的拉取工单（主动页面扫码）
            {
                // Asks TaskCache for this equipment's tasks, then waits timeOut milliseconds (500
                // by default) before looking again. If nothing has arrived by then, the method
                // returns null.
                taskCache.Require(equipmentCode);
                System.Threading.Thread.Sleep(timeOut);
                taskItem = GetWaitCacheItem(equipmentCode);
            }
            if (taskItem != null)//把拉取的批次的任务放在lotdic的缓存
            {
                // Remembering the lot lets a later UpdateTaskStatus call without a lot code act on
                // this task.
                _equipLotCache[equipmentCode] = taskItem.LotCode;
            }
            return taskItem;
        }

        /// <summary>
        /// EAP工单+批次号请求，定点某个工单
        /// </summary>
        /// <param name="equipmentCode"></param>
        /// <param name="lotcode"></param>
        /// <param name="timeOut">超时时间（毫秒）</param>
        /// <returns></returns>
        public TaskItem EapLotcodeCallTask(string equipmentCode, string lotcode, int timeOut = 500)
        {
            if (_equipLotCache.ContainsKey(equipmentCode))
            {
                _equipLotCache.TryRemove(equipmentCode, out string k);
            }

            // First looks for a work-assigned task with exactly the requested lot.
            TaskItem taskItem = GetWaitCacheItem(equipmentCode, lotcode);
            if (taskItem == null)//注意扫描二维码的拉取工单（主动页面扫码）
            {
                var cw = taskCache.Require(equipmentCode, lotcode);
                // GetT(equipmentCode) is this equipment's entry in the returned collection.
                // Without one there is nothing to wait for, so null is returned at once with no
                // sleep.
                if (cw == null || cw.GetT(equipmentCode) == null)
                {
                    //当前机台无对应任务，返回空任务
                    return null;
                }
                else
                {
                    //请求后休眠，放server同步到本地
                    System.Threading.Thread.Sleep(timeOut);
                    string lotCode1 = lotcode;
                    // If the answer carries a different lot for this equipment, the lookup follows
                    // it: asked for LOT-A but given LOT-B, it searches for LOT-B.
                    if (cw.GetT(equipmentCode).LotCode != lotCode1)
                    {
                        lotCode1 = cw.GetT(equipmentCode).LotCode;
                    }
                    taskItem = GetWaitCacheItem(equipmentCode, lotCode1);
                }
            }

            if (taskItem != null)//把拉取的批次的任务放在lotdic的缓存
            {
                _equipLotCache[equipmentCode] = taskItem.LotCode;
            }
            return taskItem;
        }
        /// <summary>
        /// 更新任务缓存
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public InvokeMessage UpdateTaskCache(TaskItem item)
        {
            InvokeMessage im = new InvokeMessage { IsSuccess = false };
            // The cache update decides IsSuccess. UpdateRecord then copies the status into the
            // newest history row, and an exception there propagates rather than changing
            // IsSuccess.
            bool isOk = DataCache.Update(item);
            UpdateRecord(item);
            im.IsSuccess = isOk;
            return im;
        }
        /// <summary>
        /// 更新设备任务状态
        /// </summary>
        /// <param name="equipmentCode"></param>
        /// <param name="taskStatus"></param>
        /// <param name="lotCode"></param>
        /// <returns></returns>
        public InvokeMessage UpdateTaskStatus(string equipmentCode, int taskStatus, string lotCode = "")
        {
            // Retries once on failure, so a call that times out twice blocks for about 20 seconds
            // in total.
            var res = UpdateTaskStatusAsyc(equipmentCode, taskStatus, lotCode);
            if (!res.IsSuccess)
            {
                Logger.Warn($"UpdateTaskStatus 实行失败 :{res.ErrorMsg}, 再次执行");
                res = UpdateTaskStatusAsyc(equipmentCode, taskStatus, lotCode);
            }

            return res;
        }

        private InvokeMessage UpdateTaskStatusAsyc(string equipmentCode, int taskStatus, string lotCode = "")
        {
            // The work runs on its own thread and reports through the completion source, so the
            // caller can give up after a fixed wait.
            var tcs = new TaskCompletionSource<InvokeMessage>();
            var task = new Thread(() =>
            {
                try
                {
                    Logger.Info($"UpdateTaskStatus equipmentCode:{equipmentCode},taskStatus:{taskStatus},lotCode:{lotCode}");

                    var im = new InvokeMessage { IsSuccess = false };
                    // An explicit lot code wins, otherwise the remembered lot is used; with
                    // neither, the lookup runs with an empty lot code.
                    if (string.IsNullOrEmpty(lotCode) && _equipLotCache.ContainsKey(equipmentCode))
                    {
                        lotCode = _equipLotCache[equipmentCode];
                    }
                    Logger.Info($"UpdateTaskStatus get dispatch");

                    var item = DataCache.Get(equipmentCode, lotCode);
                    if (item != null)
                    {
                        // Only the status changes on the cached item, which is then saved to the
                        // cache and to its newest history record.
                        item.DispatchStatus = taskStatus;

                        Logger.Info($"UpdateTaskStatus update dispatch");
                        bool isOk = DataCache.Update(item);
                        UpdateRecord(item);
                        im.IsSuccess = isOk;
                    }
                    else
                    {
                        Logger.Info($"任务不存在 equipmentCode:{equipmentCode},taskStatus:{taskStatus},lotCode:{lotCode}");
                    }

                    im.ErrorMsg = "任务不存在!";
                    tcs.SetResult(im);

                }
                catch (Exception ex)
                {
                    // The exception is only logged. No result is set, so the caller's wait runs
                    // the full 10 seconds and returns the timeout message.
                    Logger.WarnException(ex);
                }
            });

            task.Start();
            InvokeMessage res;
            // Waits at most 10000 ms for the worker's result.
            if (tcs.Task.Wait(10000))
                res = tcs.Task.Result;
            else
                res = new InvokeMessage { IsSuccess = false, ErrorMsg = "执行超时" };

            try
            {
                // Abort targets a worker still running after a timeout, and any exception it
                // raises is swallowed so the result is still returned.
                task?.Abort();
            }
            catch { }
            return res;
        }
        /// <summary>
        /// 更新调度记录
        /// </summary>
        /// <param name="item"></param>
        private void UpdateRecord(TaskItem item)
        {
            var client = (DataCache.dBHelper.Client as MellariaOrmClient).SqlSugarClient;
            using (client)
            {
                // Only the latest history row by DispatchTime for this equipment and lot is
                // touched, so earlier dispatches of the same lot keep their old status.
                var record = client
                        .Queryable<TaskItem_Record>()
                        .Where(m => m.EquipmentCode == item.EquipmentCode && m.LotCode == item.LotCode)
                        .OrderBy(m => m.DispatchTime, OrderByType.Desc)
                        .First();
                if (record == null)
                {
                    // With no history row there is nothing to update, and the cache change already
                    // made stands.
                    return;
                }

                // Only DispatchStatus is copied, and the record's other fields keep their values.
                record.DispatchStatus = item?.DispatchStatus;

                client.Ado.UseTran(() =>
                {
                    client.Updateable(record).ExecuteCommand();
                });
            }
        }
        /// <summary>
        /// 缓存机台
        /// </summary>
        /// <param name="taskItems">任务项列表</param>
        public void AddTaskList(List<TaskItem> taskItems)
        {
            if (taskItems == null)
                return;
            foreach (var taskItem in taskItems)
            {
                // The client is obtained and disposed per task item, each with its own
                // transaction, so a failure on a later item leaves earlier items saved.
                var client = (DataCache.dBHelper.Client as MellariaOrmClient).SqlSugarClient;
                using (client)
                {
                    // PnlList is flattened into the PnlCodes string column before saving, and
                    // GetTaskItembyBarcode parses it back.
                    taskItem.PnlCodes = TaskItem.ConvertPnlist(taskItem?.PnlList);
                    // Equipment code plus lot code identify one cached task.
                    var exitst = client
                       .Queryable<TaskItem>()
                       .Where(m => m.EquipmentCode == taskItem.EquipmentCode && m.LotCode == taskItem.LotCode)
                       .First();

                    //记录调度历史记录
                    var record = ClassClone.Mapper<TaskItem_Record, TaskItem>(taskItem);

                    // A new lot inserts the task and a history row. An existing one is replaced by
                    // delete-then-insert and still gets a new history row, so the record table
                    // keeps every dispatch.
                    if (exitst == null)
                    {
                        client.Ado.UseTran(() =>
                        {
                            client.Insertable(taskItem).ExecuteCommand();
                            client.Insertable(record).ExecuteCommand();
                        });
                    }
                    else
                    {
                        client.Ado.UseTran(() =>
                        {
                            client.Deleteable(exitst).ExecuteCommand();
                            client.Insertable(taskItem).ExecuteCommand();
                            client.Insertable(record).ExecuteCommand();
                        });
                    }
                }
            }
        }
        /// <summary>
        /// 多配方解开为多个工单
        /// </summary>
        /// <param name="taskItems">工单列表</param>
        /// <returns></returns>
        public List<TaskItem> GroupRecipeToTaskList(List<TaskItem> taskItems)
        {
            List<TaskItem> list = new List<TaskItem>();
            try
            {
                foreach (var task in taskItems)
                {
                    task.PnlCodes = TaskItem.ConvertPnlist(task?.PnlList);
                    if (task.RecipeInfo != null && task.RecipeInfo.Any())
                    {
                        foreach (var recipe in task.RecipeInfo)
                        {
                            // Each recipe yields a deep copy bound to that recipe's equipment. A
                            // task with recipes for EQ1 and EQ2 becomes two tasks that differ only
                            // in EquipmentCode, recipe and parameters.
                            var copy = (TaskItem)task.DeepClone();
                            copy.EquipmentCode = recipe.EquipmentCode;
                            copy.EquipRecipeInfo = recipe;
                            copy.RecipeName = recipe.RecipeName;
                            // When the recipe carries no parameters, Paras stays as cloned from
                            // the original task.
                            if (copy.EquipRecipeInfo.Paras != null && copy.EquipRecipeInfo.Paras.Any())
                            {
                                copy.Paras = TaskItem.ConvertParas(copy.EquipRecipeInfo.Paras);
                            }
                            list.Add(copy);
                        }
                    }
                    else
                    {
                        // Tasks without recipes pass through as the same object, not a copy.
                        list.Add(task);
                    }
                }
            }
            catch (Exception)
            {
                // The catch only rethrows, so any failure, such as a null list, reaches the caller
                // with no partial result.
                throw;
            }

            return list;
        }

        /// <summary>
        /// 从缓存中移除任务
        /// </summary>
        /// <param name="equipmentCode"></param>
        /// <param name="lotCode"></param>
        /// <returns></returns>
        public InvokeMessage CancleTask(string equipmentCode, string lotCode)
        {
            InvokeMessage im = new InvokeMessage { IsSuccess = false };
            var item = DataCache.Get(equipmentCode, lotCode);
            if (item != null)
            {
                // Only in-production tasks are refused, and a task with any other status,
                // including completed, is deleted.
                if (item.DispatchStatus == (int)TaskStatus.InProduction)//生产中的需取消
                {
                    im.IsSuccess = false;
                    im.ErrorMsg = "任务已开始，无法取消！";


                }
                else
                {
                    DataCache.Delete(item);

                    im.IsSuccess = true;
                }

                return im;
            }
            else
            {
                im.ErrorMsg = "任务不存在!";
            }

            return im;
        }
        /// <summary>
        /// 清空设备任务记录
        /// </summary>
        /// <param name="equipmentCode"></param>
        /// <returns></returns>
        public InvokeMessage ClearTaskCache(string equipmentCode)
        {
            InvokeMessage im = new InvokeMessage { IsSuccess = false };
            var client = (DataCache.dBHelper.Client as MellariaOrmClient).SqlSugarClient;
            using (client)
            {
                // Success requires at least one deleted row, so an equipment with no tasks gets
                // the not-found message.
                if (client
                   .Deleteable<TaskItem>()
                   .Where(m => m.EquipmentCode == equipmentCode)
                   .ExecuteCommand() > 0)
                {
                    im.IsSuccess = true;
                    return im;
                }
            }
            im.ErrorMsg = "任务不存在!";
            return im;

        }
        /// <summary>
        /// 获取设备任务缓存
        /// </summary>
        /// <param name="equipmentCode"></param>
        /// <returns></returns>
        public List<TaskItem> GetEquipCacheList(string equipmentCode)
        {
            var client = (DataCache.dBHelper.Client as MellariaOrmClient).SqlSugarClient;
            using (client)
            {

                // Rows come back ordered oldest dispatch first, without the ConvertRecipe step
                // that the cache lookups apply.
                return client
                    .Queryable<TaskItem>()
                    .Where(m => m.EquipmentCode == equipmentCode)
                    .OrderBy(m => m.DispatchTime, OrderByType.Asc)
                    .ToList();
            }
        }

        /// <summary>
        /// Same as GetEquipCacheList but across all equipment.
        /// </summary>
        public List<TaskItem> GetEquipAllCache()
        {
            var client = (DataCache.dBHelper.Client as MellariaOrmClient).SqlSugarClient;
            using (client)
            {

                return client
                    .Queryable<TaskItem>()
                    .OrderBy(m => m.DispatchTime, OrderByType.Asc)
                    .ToList();
            }
        }
        /// <summary>
        /// 清除设备缓存任务
        /// </summary>
        /// <param name="equipmentCode"></param>
        /// <returns></returns>
        public bool ClearEquipCacheList(string equipmentCode)
        {
            var client = (DataCache.dBHelper.Client as MellariaOrmClient).SqlSugarClient;
            using (client)
            {
                // Same delete as ClearTaskCache, but it returns only a bool.
                return client
                     .Deleteable<TaskItem>()
                     .Where(m => m.EquipmentCode == equipmentCode)
                     .ExecuteCommand() > 0;
            }
        }

        public bool ClearEquipCache(string equipmentCode, string lot)
        {
            var client = (DataCache.dBHelper.Client as MellariaOrmClient).SqlSugarClient;
            using (client)
            {
                // Deletes only the given equipment's row for that lot.
                return client
                     .Deleteable<TaskItem>()
                     .Where(m => m.EquipmentCode == equipmentCode && m.LotCode == lot)
                     .ExecuteCommand() > 0;
            }
        }

        /// <summary>
        /// 清除全部缓存
        /// </summary>
        /// <returns></returns>
        public bool ClearAll()
        {
            var client = (DataCache.dBHelper.Client as MellariaOrmClient).SqlSugarClient;
            using (client)
            {
                // Deletes every cached task, and returns false when the table was already empty.
                return client
                     .Deleteable<TaskItem>()
                     .ExecuteCommand() > 0;
            }
        }
        /// <summary>
        /// 清除任务缓存
        /// </summary>
        /// <param name="lotCode"></param>
        /// <returns></returns>
        public bool ClearByLotCode(string lotCode)
        {
            var client = (DataCache.dBHelper.Client as MellariaOrmClient).SqlSugarClient;
            using (client)
            {
                // Matches the trimmed lot across all equipment, so the lot is removed from every
                // machine it was assigned to.
                return client
                   .Deleteable<TaskItem>()
                   .Where(m => m.LotCode == lotCode.Trim())
                   .ExecuteCommand() > 0;
            }
        }
        /// <summary>
        /// 获取当前机台的批次号
        /// </summary>
        /// <param name="equipmentCode"></param>
        /// <returns></returns>
        private string GetCacheLotCode(string equipmentCode)
        {
            if (_equipLotCache.ContainsKey(equipmentCode))
            {
                return _equipLotCache[equipmentCode];
            }

            // Returns an empty string, not null, when no lot is remembered.
            return string.Empty;
        }

        /// <summary>
        /// 根据pnl 扫码信息获取调度任务
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="barcode">pnl 扫码结果</param>
        /// <returns></returns>
        public TaskItem GetTaskItembyBarcode(string equipmentCode, string barcode)
        {
            var client = (DataCache.dBHelper.Client as MellariaOrmClient).SqlSugarClient;
            using (client)
            {
                // Completed tasks and tasks without panel codes are excluded in the query, before
                // the in-memory barcode search.
                var lst = client.Queryable<TaskItem>()
                        .Where(m => m.EquipmentCode == equipmentCode && m.DispatchStatus != (int)TaskStatus.ProductionCompleted && !string.IsNullOrEmpty(m.PnlCodes)).ToList();
                foreach (var taskitem in lst)
                {
                    taskitem.PnlList = TaskItem.ConvertPnlStr(taskitem?.PnlCodes);
                }
                // The first task, in query order, whose parsed panel list contains the barcode is
                // returned.
                var task = lst.Where(m => m.PnlList != null && m.PnlList.Contains(barcode)).FirstOrDefault();
                if (task != null)
                {
                    task.EquipRecipeInfo = task.ConvertRecipe();
                    return task;
                }
                else return null;
            }
        }

        #region 取缓存中的工单 指定lotcode取工单

        /// <summary>
        /// 缓存中任务项
        ///  20工作分配 30生产中
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <returns></returns>
        public TaskItem GetCacheItem(string equipmentCode, string lotcode = null)
        {
            if (string.IsNullOrEmpty(lotcode))
            {
                // Without a lot code, the lot remembered for the equipment is used.
                lotcode = GetCacheLotCode(equipmentCode);
            }

            
            // Accepts a task that is either assigned or already in production, unlike
            // GetWaitCacheItem.
            TaskItem item = DataCache.Get(equipmentCode, (int)TaskStatus.WorkAssigned, (int)TaskStatus.InProduction, lotcode);
            if (item != null)
            {
                // The found lot replaces the remembered one for this equipment.
                _equipLotCache[equipmentCode] = item.LotCode;
                item.EquipRecipeInfo = item.ConvertRecipe();
                return item;
            }
            return null;
        }
        /// <summary>
        /// 获取待作业的缓存工单
        /// </summary>
        /// <param name="equipmentCode"></param>
        /// <param name="lotcode"></param>
        /// <returns></returns>
        public TaskItem GetWaitCacheItem(string equipmentCode, string lotcode = null)
        {
            if (string.IsNullOrEmpty(lotcode))
            {
                lotcode = GetCacheLotCode(equipmentCode);
            }

            // Only work-assigned tasks (status 20) qualify, so a task already in production is not
            // returned here.
            TaskItem item = DataCache.Get(equipmentCode, (int)TaskStatus.WorkAssigned, lotcode);
            if (item != null)
            {
                _equipLotCache[equipmentCode] = item.LotCode;
                item.EquipRecipeInfo = item.ConvertRecipe();
                return item;
            }
            return null;
        }
        #endregion


        public void GetTask(string machineNo, int recordNo = 1)
        {
            // Passes a machine number and record count to TaskCache, and nothing is returned to
            // the caller.
            taskCache.Require(machineNo, recordNo);
        }

        #region 内部接口

        private void Init()
        {
            DataCache = new TaskDataCache(_dbconfig);
            taskCache = new TaskCache();
            // These delegates give TaskCache the routines that fetch a task list, persist it and
            // return it as a TaskCollection.
            taskCache.AddEntity = AddTaskItem;
            taskCache.AddFunc2 = AddTaskItem;
            taskCache.AddbySn = AddTaskItembySn;
            taskCache.ReceivedEvent += Task_ReceivedEvent;
          
        }

        public void RequsetFromServer()
        {

        }


        private void Task_ReceivedEvent(object sender, CacheItemArg<TaskCollection> e)
        {
            var item = e.Item;
            var key = e.Key;
            List<TaskItem> taskItems = new List<TaskItem>();
            var taskList = item.BaseCollection;
        }

        public TaskCollection AddTaskItem(string equipmentCode)
        {
            TaskCollection taskCollection = new TaskCollection();

            // GetEntityCollection returns an empty list unless overridden, and then nothing is
            // stored.
            List<TaskItem> taskItems = GetEntityCollection(equipmentCode);

            if (taskItems == null)
                return taskCollection;
            //增加数据到缓存中
            AddTaskList(taskItems);

            foreach (var taskItem in taskItems)
            {
                // With several tasks for one equipment, the last one's lot is remembered: LOT1
                // then LOT2 leaves LOT2.
                _equipLotCache[taskItem.EquipmentCode] = taskItem.LotCode;
                //数据操作
                taskCollection.Add(taskItem.EquipmentCode, taskItem);
            }

            return taskCollection;
        }

        public TaskCollection AddTaskItem(string equipmentCode, string lotcode)
        {
            TaskCollection taskCollection = new TaskCollection();

            List<TaskItem> taskItems = GetEntityCollection(equipmentCode, lotcode);

            if (taskItems == null)
                return taskCollection;
            //增加数据到缓存中
            AddTaskList(taskItems);

            foreach (var taskItem in taskItems)
            {
                _equipLotCache[taskItem.EquipmentCode] = taskItem.LotCode;
                //数据操作
                taskCollection.Add(taskItem.EquipmentCode, taskItem);
            }

            return taskCollection;
        }

        public TaskCollection AddTaskItembySn(string equipmentCode, string lotcode)
        {
            TaskCollection taskCollection = new TaskCollection();

            // Unlike the AddTaskItem overloads, this one stores the tasks and remembers their lots
            // but returns the collection empty.
            List<TaskItem> taskItems = GetEntityBySn(equipmentCode, lotcode);

            if (taskItems == null)
                return taskCollection;
            //增加数据到缓存中
            AddTaskList(taskItems);

            foreach (var taskItem in taskItems)
            {
                _equipLotCache[taskItem.EquipmentCode] = taskItem.LotCode;
            }

            return taskCollection;
        }

        /// <summary>
        /// These defaults return an empty TaskItem or list, and a derived manager overrides them to
        /// supply the real task data.
        /// </summary>
        public virtual TaskItem GetEntity(string equipmentCode)
        {
            return new TaskItem();
        }

        public virtual TaskItem GetEntity(string equipmentCode, string lotcode)
        {
            return new TaskItem();
        }

        public virtual List<TaskItem> GetEntityBySn(string equipmentCode, string lotcode)
        {
            return new List<TaskItem>();
        }

        public virtual List<TaskItem> GetEntityCollection(string equipmentCode)
        {
            return new List<TaskItem>();
        }

        public virtual List<TaskItem> GetEntityCollection(string equipmentCode, string lotcode)
        {
            return new List<TaskItem>();
        }
        #endregion

        public void Dispose()
        {

        }
    }

    /// <summary>
    /// A CacheManager of TaskCollection values that TaskManager uses to request tasks per
    /// equipment.
    /// </summary>
    public class TaskCache : CacheManager<TaskCollection>
    {
        public TaskCache() : base()
        {

        }
    }
}
