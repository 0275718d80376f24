/*
 * Exposes EAP operations to scripts and remote API callers (marked by ScriptAttribute and
 * APIAttribute) over one EapServer, its TaskScheduler and RecipeManager, the project's devices and
 * a SQLite database. Nearly every public method first checks _server.IsRunning and returns a
 * default or empty result while the server is stopped. Production tasks come from the scheduler
 * cache, or from MES through the MesUrlResource on a cache miss. They are then marked with
 * DispatchStatus 30 and written back through UpdateCacheTask. Recipe parameters flow from a task's
 * EquipRecipeInfo.Paras through ParamsConverter into LoadValuesToTag, which drives the project's
 * RecipeCommand by reflection. TrackIn, TrackOut, MoveIn and MoveOut post to MES and report
 * failures through EapCmdErrorEvent; the shared state is the static per-equipment lock table used
 * by CallTask and the per-instance MES stop flags.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Attributes;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.Common.Script;
using ZALVIRIO.SCADA.DataCache.Helper;
using ZALVIRIO.SCADA.EAP.Abstract;
using ZALVIRIO.SCADA.EAP.Event;
using ZALVIRIO.SCADA.EAP.Helper;
using ZALVIRIO.SCADA.EAP.Machine;
using ZALVIRIO.SCADA.EAP.Mes;
using ZALVIRIO.SCADA.EAP.Task;
using ZALVIRIO.SCADA.EventBus;
using ZALVIRIO.SCADA.EventBus.Interface;
using ZALVIRIO.SCADA.Helper.Utility;
using ZALVIRIO.SCADA.IO.SECSHelper;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.Recipe;
using ZALVIRIO.SCADA.Recipe.CacheManager;
using ZALVIRIO.SCADA.Recipe.Helper;
using ZALVIRIO.SCADA.Resource.MesResource;
using ZALVIRIO.SCADA.SqlSugar;
using ZALVIRIO.SCADA.SuperSocket;
using ZALVIRIO.SCADA.SuperSocket.Rpc;
using ZALVIRIO.SCADA.TaskScheduler;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.EAP
{
    /// <summary>
    /// Implements IBaseCommand and keeps almost no task data of its own. Task and recipe storage is
    /// delegated to the server's TaskScheduler and RecipeManager; this class only holds the MES
    /// resource reference, the lock table and the stop flags.
    /// </summary>
    public class EapCommand : BaseObject, IBaseCommand
    {
        /// <summary>
        /// Filled by Init and overwritten by TrackIn and TrackInEntity through GetUrlResource.
        /// TrackOut, MoveIn, MoveOut and TrackInReleaseTaskRecipe read it without refreshing it, so
        /// they take their missing-resource branch until Init or a TrackIn call has found the
        /// resource.
        /// </summary>
        private MesUrlResource _mesUrlResource;
        /// <summary>
        /// All scheduler, recipe and running-state access goes through this server. It is assigned
        /// in the constructor before Init reads its Config.SourceName.
        /// </summary>
        private readonly EapServer _server;
        /// <summary>
        /// Used only by the database methods at the end of the class; each of them builds a fresh
        /// SQLite DBHelper from these settings.
        /// </summary>
        private readonly DbConfig _dbConfig;
        /// <summary>
        /// Field initializers run before the constructor body, so this project is already available
        /// when Init looks up the MES resource in its Objects.
        /// </summary>
        private readonly IProject _project = ServerHostManager.GetServerHost().Project;
        /// <summary>
        /// Static, so shared by every EapCommand instance: it maps an equipment code to the object
        /// CallTask locks on. Entries are added on first use and never removed in this class, so
        /// the table grows by one entry per distinct code ever requested.
        /// </summary>
        private static ConcurrentDictionary<string, object> equitCodeDic = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Guards only the get-or-add on equitCodeDic. This makes two threads asking for the same
        /// new code end up with the same lock object instead of two different ones.
        /// </summary>
        private static object dicLock = new object();
        private readonly string RecipeKey = "RecipeNo";
        private readonly string FilePathKey = "FilePath";

        /// <summary>
        /// MES停机信号
        /// </summary>
        private Dictionary<string, bool> mesIsStopStatus = new Dictionary<string, bool>();

        /// <summary>
        /// Stores the server and database settings and then runs Init, which depends on _server
        /// already being set. A missing MES resource does not stop construction; it only leaves
        /// _mesUrlResource null.
        /// </summary>
        public EapCommand(EapServer eap, DbConfig dbConfig)
        {
            _dbConfig = dbConfig;
            _server = eap;
            Name = "EapCommand";
            Logger.Info("Create EapCommand");
            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Any exception from the lookup is caught and logged at Trace level only, leaving
            // _mesUrlResource null. Callers later see that as their missing-resource branch rather
            // than as an error.
            try
            {
                string mesSource = _server.Config.SourceName;
                if (!string.IsNullOrEmpty(mesSource) && _project.Objects.ContainsKey(mesSource))
                {
                    // The as cast yields null when the named object exists but is not a
                    // MesUrlResource, and that case is logged with the same message as a missing
                    // source.
                    _mesUrlResource = _project.Objects[mesSource] as MesUrlResource;
                    if (_mesUrlResource == null)
                    {
                        Logger.Trace("缺少Mes资源，初始化失败！");
                    }
                }
                else
                {
                    Logger.Trace("缺少Mes资源，初始化失败！");
                }
            }
            catch (Exception ex)
            {
                Logger.Trace("缺少Mes资源，初始化失败！,错误信息:" + ex.Message);
            }
        }

        /// <summary>
        /// Repeats Init's lookup but returns the resource instead of storing it. Null comes back
        /// when the source name is empty, the object is absent, the object is of another type, or
        /// the lookup throws; the wrong-type case is the only one not logged.
        /// </summary>
        private MesUrlResource GetUrlResource()
        {
            try
            {
                string mesSource = _server.Config.SourceName;
                if (!string.IsNullOrEmpty(mesSource) && _project.Objects.ContainsKey(mesSource))
                {
                    return _project.Objects[mesSource] as MesUrlResource;
                }
                else
                {
                    Logger.Trace("缺少Mes资源，初始化失败！");
                }
            }
            catch (Exception ex)
            {
                Logger.Trace("缺少Mes资源，初始化失败！,错误信息:" + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// 根据设备编码请求一个生产任务
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <returns>生产任务实体</returns>
        [ScriptAttribute(VisibleLevel.Operator, "根据设备编码请求一个生产任务", "equipmentCode:设备编码（string）", "返回：生产任务实体（TaskItem）")]
        [APIAttribute]
        public TaskItem CallTask(string equipmentCode)
        {
            // Locking happens in two stages: the global dicLock is held only while fetching or
            // creating this equipment's lock object, and the task request runs under that per-code
            // object. Two callers for EQ1 therefore queue behind each other, while a caller for
            // EQ2 proceeds in parallel.
            object obj;
            lock (dicLock)
            {
                if (!equitCodeDic.ContainsKey(equipmentCode))
                {
                    // ContainsKey followed by TryAdd cannot race here because both run under
                    // dicLock. A null equipmentCode makes ConcurrentDictionary throw
                    // ArgumentNullException before any lock object exists.
                    equitCodeDic.TryAdd(equipmentCode, new object());
                }
                equitCodeDic.TryGetValue(equipmentCode, out obj);
            }

            // The scheduler call, the status mark and the cache update all happen while the
            // per-code lock is held. One caller's task is therefore marked before the next caller
            // for the same equipment asks the scheduler.
            lock (obj)
            {
                try
                {
                    TaskItem taskItem = new TaskItem();
                    if (!_server.IsRunning)
                    {
                        return null;
                    }

                    // The null-conditional chain turns a missing server or scheduler into a null
                    // result, which is handled below as task-not-found; 500 is passed to the
                    // scheduler unchanged.
                    taskItem = _server?.TaskScheduler?.EapCallTask(equipmentCode, 500);
                    if (taskItem == null)
                    {
                        Logger.Trace("没找到该设备" + equipmentCode + "的任务！");
                        return null;
                    }
                    else
                    {
                        // The handed-out task is marked with DispatchStatus 30 and pushed back
                        // into the scheduler cache. UpdateCacheTask's response is not checked, so
                        // the task is returned even when the cache update reports failure.
                        taskItem.DispatchStatus = 30;
                        UpdateCacheTask(taskItem);
                        Logger.Trace("CallTask，获取生产任务，设备编码：" + taskItem.EquipmentCode + ",批次号：" + taskItem.LotCode);
                        return taskItem;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("CallTask，获取生产任务，设备编码：" + equipmentCode + ",失败原因：" + ex.Message);
                    // The exception is logged and rethrown, and callers such as DeviceLoadTask and
                    // DevicesLoadTask receive it in their own catch blocks. The per-code lock is
                    // released as the exception leaves the lock statement.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 根据设备编码请求一个生产任务
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <returns>生产任务实体</returns>
        [ScriptAttribute(VisibleLevel.Operator, "根据设备编码请求一个生产任务", "equipmentCode:设备编码（string）", "返回：生产任务实体（TaskItem）")]
        [APIAttribute]
        public TaskItem TrackInReleaseTaskRecipe(string equipmentCode, string sn)
        {
            // Returns null while stopped; past this point a MES URL and a known device are both
            // required before either the cache or MES is consulted.
            if (!_server.IsRunning)
            {
                return null;
            }
            // Reads the stored _mesUrlResource as left by Init or the last TrackIn call, without
            // refreshing it.
            if (_mesUrlResource?.MesServerUrl != null)
            {
                if (!CheckEquipmentExist(equipmentCode, "TrackInReleaseTaskRecipe"))
                {
                    return null;
                }

                // Cache first: a waiting item for this equipment and sn is reused without
                // contacting MES. Only when the scheduler has none is MES asked, and the tasks MES
                // returns are added to the scheduler.
                TaskItem item = _server?.TaskScheduler.GetWaitCacheItem(equipmentCode, sn);
                if (item == null)
                {
                    // 调用Mes获取生产任务
                    TrackInReleaseTaskRecipe trackInReleaseTaskRecipe = new TrackInReleaseTaskRecipe(equipmentCode, sn);
                    // The MES request object is built from the equipment code and sn, and 30000 is
                    // passed to ApiHelper.Post. A null response, or one with Success false, is
                    // logged and returns null.
                    MesResponse<EapTask> response = ApiHelper.Post<MesResponse<EapTask>>(_mesUrlResource.MesServerUrl, trackInReleaseTaskRecipe, 30000);
                    if (response != null && response.Success)
                    {
                        EapTask eapTask = response.Result;
                        if (eapTask != null)
                        {
                            // The requested code is written into the MES result before splitting,
                            // so every task produced by SeparateReceipetoTasks carries this
                            // equipment's code.
                            eapTask.EquipmentCode = equipmentCode;
                            //拆分任务
                            var taskItemRecord = EapTaskManager.SeparateReceipetoTasks(eapTask);

                            //加入缓存集合
                            if (taskItemRecord != null)
                            {
                                // Every split task, not just the returned one, is marked with
                                // DispatchStatus 30 before being added. If the MES result splits
                                // into three tasks, all three enter the scheduler with status 30
                                // and the first is returned.
                                foreach (var t in taskItemRecord) 
                                {
                                    t.DispatchStatus = 30;
                                }
                                // AddTaskList runs before the count check, so an empty list is
                                // still handed to the scheduler and the call then returns null.
                                _server.TaskScheduler.AddTaskList(taskItemRecord);
                                if (taskItemRecord.Count <= 0)
                                {
                                    return null;
                                }
                                else
                                {
                                    return taskItemRecord[0];
                                }

                            }
                        }

                        // Reached when MES succeeded but sent no result, or when splitting
                        // produced null.
                        return null;
                    }
                    else
                    {
                        Logger.Info("根据设备编码请求一个生产任务:" + response?.Message + ",获取任务失败");
                        return null;
                    }
                }

                if (item == null)
                {
                    return null;
                }

                // Cache-hit path: the reused item is marked 30 and written back through
                // UpdateCacheTask, as in CallTask, and returned without a MES round trip.
                item.DispatchStatus = 30;
                UpdateCacheTask(item);
                return item;
            }
            else
            {
                Logger.Warn("Mes资源不存在");
            }

            Logger.Info("TrackInReleaseTaskRecipe:设备编码" + equipmentCode + ",载具/LOT号：" + sn + "，获取任务失败");
            return null;
        }

        /// <summary>
        /// 根据设备编码与Lot号请求一个生产任务
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="lotcode">批次号</param>
        /// <returns>生产任务实体</returns>
        [ScriptAttribute(VisibleLevel.Operator, "根据设备编码与Lot号请求一个生产任务", "equipmentCode:设备编码,lotcode:批次号", "返回：生产任务实体（TaskItem）")]
        [APIAttribute]
        public Response<TaskItem> LotCodeCallTask(string equipmentCode, string lotcode)
        {
            // Unlike CallTask, this takes no per-equipment lock and does not check that the
            // equipment exists; it asks the scheduler for the task matching both code and lot.
            // While stopped, the response is returned at its defaults, with no Data and no Error.
            Response<TaskItem> response = new Response<TaskItem>();
            if (!_server.IsRunning)
            {
                return response;
            }

            TaskItem taskItem = _server.TaskScheduler.EapLotcodeCallTask(equipmentCode, lotcode, 500);
            if (taskItem == null)
            {
                // A missing task is reported through Error and IsSuccess false rather than through
                // a null return, so callers should read Data only after checking IsSuccess.
                response.Error = new Error() { Message = "没找到该设备的任务！" };
                Logger.Trace("没找到该设备" + equipmentCode + ",Lot" + lotcode + "的任务！");
                response.IsSuccess = false;
                return response;
            }
            else
            {
                // Same marking as CallTask: status 30, followed by a cache write whose result is
                // ignored.
                taskItem.DispatchStatus = 30;
                UpdateCacheTask(taskItem);
                Logger.Trace("LotCodeCallTask，获取生产任务，设备编码：" + taskItem.EquipmentCode + ",批次号：" + taskItem.LotCode);
                Response<TaskItem> response1 = new Response<TaskItem>()
                {
                    Data = taskItem
                };
                response1.IsSuccess = true;
                response = response1;
                return response;
            }
        }

        /// <summary>
        /// 写入单个设备任务
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <returns>结果信息</returns>
        public Response<bool> DeviceLoadTask(string equipmentCode)
        {
            // Data starts false and becomes true only once a device with a matching AssetsCode has
            // been found and LoadTask has been invoked. The load's own outcome is carried
            // separately in IsSuccess and Error.Message, so Data true with IsSuccess false means
            // the device rejected the task.
            Response<bool> response = new Response<bool>()
            {
                Data = false
            };
            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                // An unknown equipment code returns quietly, with Data false and no Error; the
                // reason appears only in the log written by CheckEquipmentExist.
                if (!CheckEquipmentExist(equipmentCode, "DeviceLoadTask"))
                {
                    return response;
                }
                // CallTask takes the per-equipment lock and marks the task with status 30 before
                // it is written to the device. The status therefore changes even if the device
                // load later fails.
                TaskItem taskItem = CallTask(equipmentCode);
                // Devices are looked up in the project object named IO, cast to DAQManager.
                var daqmanager = _project.Objects["IO"] as DAQManager;
                var dictask = taskItem.ObjectToMap();
                JsonHelper.TransferObjectJsonSerialize(dictask, true);
                // Finds the first device whose AssetsCode equals the code by scanning all devices;
                // if two devices share a code, only the first receives the task.
                var device = daqmanager.Devices.Values.Where(m => m.AssetsCode == equipmentCode)
                     .FirstOrDefault();
                if (device != null)
                {
                    // The task is passed as a property map, with 5000 passed through to LoadTask.
                    InvokeResult invokeResult = device.LoadTask(dictask, 5000);
                    response.Error = new Error() { Message = invokeResult.Message };
                    response.IsSuccess = invokeResult.IsSuccess;
                    response.Data = true;
                    return response;
                }
                else
                {
                    response.Error = new Error() { Message = "设备不存在!" };
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including those rethrown by CallTask, become the Error message,
                // while IsSuccess and Data keep their defaults.
                response.Error = new Error() { Message = ex.Message };
            }
            return response;
        }

        /// <summary>
        /// 根据设备编码与批次写入单个设备任务
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="lotCode">批次</param>
        /// <returns>结果信息</returns>
        public Response<bool> DeviceLoadTaskLot(string equipmentCode, string lotCode)
        {
            // Same sequence as DeviceLoadTask, except that the task is chosen by lot through
            // LotCodeCallTask, which does not lock per equipment.
            Response<bool> response = new Response<bool>()
            {
                Data = false
            };
            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                if (!CheckEquipmentExist(equipmentCode, "DeviceLoadTaskLot"))
                {
                    return response;
                }
                // The response's Data is read without checking IsSuccess first.
                var eqptItemResponse = LotCodeCallTask(equipmentCode, lotCode);
                var daqmanager = _project.Objects["IO"] as DAQManager;
                var dictask = eqptItemResponse.Data.ObjectToMap();
                JsonHelper.TransferObjectJsonSerialize(dictask, true);
                var device = daqmanager.Devices.Values.Where(m => m.AssetsCode == equipmentCode)
                     .FirstOrDefault();
                if (device != null)
                {
                    InvokeResult invokeResult = device.LoadTask(dictask, 5000);
                    response.Error = new Error() { Message = invokeResult.Message };
                    response.IsSuccess = invokeResult.IsSuccess;
                    response.Data = true;
                    return response;
                }
                else
                {
                    response.Error = new Error() { Message = "设备不存在!" };
                }
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.Message };
            }
            return response;
        }

        /// <summary>
        /// 写入多个设备任务
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <returns>结果信息</returns>
        public Response<bool> DevicesLoadTask(string[] equipmentCode)
        {
            // One task is requested for the first code only, and the same property map is loaded
            // into every listed device. The loop stops at the first failed LoadTask with IsSuccess
            // false, while a code with no matching device only sets the error message and the loop
            // goes on. For [A, B] with B unknown, A is loaded and the result is IsSuccess true and
            // Data true, with the device-missing message in Error.
            Response<bool> response = new Response<bool>()
            {
                Data = false
            };

            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                // Unlike DeviceLoadTask, there is no equipment existence check here, and the map
                // is not passed through TransferObjectJsonSerialize.
                TaskItem taskItem = CallTask(equipmentCode.FirstOrDefault());
                var daqmanager = _project.Objects["IO"] as DAQManager;
                var dictask = taskItem.ObjectToMap();
                foreach (var code in equipmentCode)
                {
                    var device = daqmanager.Devices.Values.Where(m => m.AssetsCode == code)
                     .FirstOrDefault();
                    if (device != null)
                    {
                        var invokeResult = device.LoadTask(dictask, 5000);
                        if (invokeResult.IsSuccess) continue;
                        else
                        {
                            response.IsSuccess = false;
                            response.Data = false;
                            return response; ;
                        }
                    }
                    else
                    {
                        response.Error = new Error() { Message = "设备不存在!" };
                    }
                }
                response.IsSuccess = true;
                response.Data = true;
                return response;
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.Message };
            }
            return response;
        }

        /// <summary>
        /// 批量写入多个设备
        /// </summary>
        /// <param name="equipmentCode"></param>
        /// <param name="dic">写入键值对</param>
        /// <returns>下载是否成功</returns>
        [ScriptAttribute(VisibleLevel.Operator, "批量写入多个设备", "equipmentCode:设备编码,dic:写入键值对", "返回：下载是否成功（Response）")]
        [APIAttribute("批量写入多个设备", "下载是否成功", "设备编码（string）", "写入键值对（Dictionary<string, object>）")]
        public Response<bool> DicWriteTags(string[] equipmentCode, Dictionary<string, object> dic)
        {
            // Writes the caller's key/value map, not a task, to every device whose AssetsCode
            // matches, through LoadTask with 5000 passed through. As in DevicesLoadTask, the first
            // failed load ends the loop with IsSuccess false, and an empty code array reaches the
            // end with IsSuccess and Data true.
            Response<bool> response = new Response<bool>()
            {
                Data = false
            };
            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                var daqmanager = _project.Objects["IO"] as DAQManager;
                foreach (var code in equipmentCode)
                {
                    var device = daqmanager.Devices.Values.Where(m => m.AssetsCode == code)
                     .FirstOrDefault();
                    if (device != null)
                    {
                        var invokeResult = device.LoadTask(dic, 5000);
                        if (invokeResult.IsSuccess) continue;
                        else
                        {
                            response.IsSuccess = false;
                            response.Data = false;
                            return response; ;
                        }
                    }
                    else
                    {
                        response.Error.Message = "设备不存在!";
                    }
                }
                response.IsSuccess = true;
                response.Data = true;
                return response;
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.Message };
            }
            return response;

        }

        /// <summary>
        /// 获取失败缓存
        /// </summary>
        public Dictionary<string, TaskCollection> GetFaildCache()
        {
            // Builds a new dictionary from the scheduler's ExcuteCache at call time. The
            // TaskCollection values are the same objects the scheduler holds, so changes made
            // through them are shared. No running check is made.
            return _server.TaskScheduler.ExcuteCache.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// 任务重试
        /// </summary>
        /// <param name="equipmentCode"></param>
        /// <param name="lotid"></param>
        /// <returns></returns>
        public bool TaskRetry(string equipmentCode, string lotid)
        {
            // Returns true only when the equipment has an entry in ExcuteCache and its
            // TaskCollection yields a non-null item for lotid. This method itself changes nothing.
            if (_server.TaskScheduler.ExcuteCache.TryGetValue(equipmentCode, out TaskCollection taskCollection))
            {
                if (taskCollection.GetT(lotid) != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 取消指定批次号的生产任务
        /// </summary>
        /// <param name="taskInfos">生产任务集合</param>
        /// <returns>更新结果与信息</returns>
        [APIAttribute("取消指定批次号的生产任务", "更新结果与信息（List<bool>）", "生产任务集合（List<TaskInfo>）")]
        public Response<List<bool>> CancleTask(List<TaskInfo> taskInfos)
        {
            // Cancels each equipment/lot pair in order and records one bool per pair, so Data[i]
            // is the outcome for taskInfos[i]. IsSuccess true only means the loop finished; an
            // exception partway through discards the partial list and leaves Data null.
            Response<List<bool>> response = new Response<List<bool>>();
            if (!_server.IsRunning)
            {
                return response;
            }

            List<bool> b = new List<bool>();
            try
            {
                foreach (var t in taskInfos)
                {
                    var invoke = _server.TaskScheduler.CancleTask(t.EquipmentCode, t.LotCode);
                    b.Add(invoke.IsSuccess);
                }
                response.IsSuccess = true;
                response.Data = b;
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.Message };
            }
            return response;
        }

        /// <summary>
        /// 清除指定设备的缓存
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <returns>更新结果与信息</returns>
        [APIAttribute("清除指定设备的缓存", "更新结果与信息", "设备编码（string）")]
        public Response<bool> ClearTaskCache(string equipmentCode)
        {
            Response<bool> response = new Response<bool>()
            {
                Data = false
            };
            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                // The scheduler's ErrorMsg is copied into Error even on success, so a non-null
                // Error does not by itself mean failure. Exceptions here are reported with their
                // full ToString text rather than only the message.
                var invoke1 = _server.TaskScheduler.ClearTaskCache(equipmentCode);
                response.IsSuccess = invoke1.IsSuccess;
                response.Data = invoke1.IsSuccess;
                response.Error = new Error() { Message = invoke1.ErrorMsg };
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.ToString() };
            }
            return response;
        }

        /// <summary>
        /// 更新指定生产任务
        /// </summary>
        /// <param name="item">更新的生产任务实体</param>
        /// <returns>更新结果与信息</returns>
        [APIAttribute("更新指定生产任务", "更新结果与信息", "更新的生产任务实体（TaskItem）")]
        public Response<bool> UpdateCacheTask(TaskItem item)
        {
            Response<bool> response = new Response<bool>()
            {
                Data = false
            };
            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                // Writes the given item back into the scheduler's cache. CallTask,
                // LotCodeCallTask, TrackInReleaseTaskRecipe and DownloadEquipTask all call this
                // after setting DispatchStatus 30 and ignore its result.
                var invoke = _server.TaskScheduler.UpdateTaskCache(item);
                response.IsSuccess = invoke.IsSuccess;
                response.Data = invoke.IsSuccess;
                response.Error = new Error() { Message = invoke?.ErrorMsg };

            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.Message };
            }
            return response;
        }

        /// <summary>
        /// 更新指定生产任务状态
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="lotCode">批次号</param>
        /// <param name="taskStatus">生产任务状态</param>
        /// <returns>下载是否成功</returns>
        [ScriptAttribute(VisibleLevel.Operator, "更新指定生产任务状态", "equipmentCode：设备编码，lotCode：设备编码，taskStatus：任务状态", "返回：下载是否成功（Response）")]
        [APIAttribute("更新指定生产任务状态", "更新结果与信息", "设备编码", "批次号", "生产任务状态")]
        public Response<bool> UpdateTaskStatus(string equipmentCode, string lotCode, int taskStatus)
        {
            // Logged before the running check, so calls made while the server is stopped still
            // appear in the log.
            Logger.Info($"UpdateTaskStatus equipmentCode:{equipmentCode},lotCode:{lotCode},taskStatus:{taskStatus}");
            Response<bool> response = new Response<bool>()
            {
                Data = false
            };
            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                // The scheduler takes the status before the lot, the reverse of this method's own
                // parameter order; keep that in mind when changing either signature.
                var iMsg = _server.TaskScheduler.UpdateTaskStatus(equipmentCode, taskStatus, lotCode);
                response.IsSuccess = iMsg.IsSuccess;
                response.Data = iMsg.IsSuccess;
                response.Error = new Error() { Message = iMsg.ErrorMsg };

            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.Message };
            }
            return response;
        }

        /// <summary>
        /// 批量下载生产任务，缓存用
        /// </summary>
        /// <param name="eapTask">生产任务实体集合</param>
        /// <returns>下载是否成功</returns>
        [APIAttribute("批量下载生产任务，缓存用", "下载是否成功", "生产任务实体集合")]
        public Response<bool> DownloadTask(List<TaskItem> eapTask)
        {
            Response<bool> response = new Response<bool>()
            {
                Data = false
            };
            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                // Incoming items are regrouped by GroupRecipeToTaskList before being added. An
                // empty grouping is only logged, and the call still reports success.
                List<TaskItem> list = _server.TaskScheduler.GroupRecipeToTaskList(eapTask);
                if (!list.Any())
                {
                    Logger.Info("DownloadTask:拆分任务信息为空!");
                }

                _server.TaskScheduler.AddTaskList(list);
                response.IsSuccess = true;
                response.Data = true;
                return response;
            }
            catch (Exception ex)
            {
                Logger.Warn("DownloadTask 下载任务失败:" + ex.Message);
                response.Error = new Error() { Message = ex.Message };
                return response;
            }
        }

        /// <summary>
        /// 下载设备单个生产任务
        /// </summary>
        /// <param name="eapTask">生产任务实体</param>
        /// <returns>下载是否成功</returns>
        [ScriptAttribute(VisibleLevel.Operator, "下载设备单个生产任务", "生产任务实体（TaskItem）", "返回：下载是否成功（bool）")]
        [APIAttribute]
        public Response<bool> DownloadEquipTask(TaskItem eapTask)
        {
            Response<bool> response = new Response<bool>()
            {
                Data = false
            };
            // Logged before the running check, as in UpdateTaskStatus.
            Logger.Info("DownloadEquipTask,EquipmentCode:" + eapTask.EquipmentCode + ",LotCode:" + eapTask.LotCode);

            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                // The task is split into items, the items are added to the scheduler, and one task
                // for this equipment is taken at once through EapCallTask, marked 30 and cached.
                // Finally an Eap/TaskDownload event is raised. The task taken is whichever one the
                // scheduler hands out, which need not be one just added, and this call does not go
                // through CallTask's per-equipment lock.
                string equipmentCode = eapTask.EquipmentCode;
                //拆分
                List<TaskItem> taskItemRecord = EapTaskManager.SeparateReceipetoTasks(eapTask);
                //加入任务集合接口
                _server.TaskScheduler.AddTaskList(taskItemRecord);
                //响应写入任务
                var taskItem = _server?.TaskScheduler?.EapCallTask(equipmentCode, 500);
                if (taskItem == null)
                {
                    response.Data = false;
                    response.Error = new Error() { Message = "写入任务失败!" };
                    return response;
                }
                // Success is set before the cache write and the event, so an exception from either
                // still ends in the catch with IsSuccess false.
                response.Data = true;
                response.IsSuccess = true;
                taskItem.DispatchStatus = 30;
                UpdateCacheTask(taskItem);
                //发送事件可以触发绑定的流程
                var device = DeviceHelper.GetDevice(eapTask.EquipmentCode);
                if (device != null)
                {
                    // The event carries the module name Eap, the event name TaskDownload and the
                    // device's FullName, which is what flows bound to this event receive.
                    var eventServer = ServerHostManager.GetServerHost().Project.EventManager.EventServer;
                    var eventInfo = new EventInfo();
                    eventInfo.ModuleName = "Eap";
                    eventInfo.EventName = "TaskDownload";
                    var eventArg = new Common.Event.EventValueArg();
                    eventArg.FullName = device.FullName;
                    eventArg.ValueType = typeof(string).FullName;
                    eventServer.Trigger(eventInfo, eventArg);
                }
                return response;
            }
            catch (Exception ex)
            {
                Logger.Warn("DownloadEquipTask 下载任务失败:" + ex.Message);
                response.IsSuccess = false;
                response.Error = new Error() { Message = ex.Message };
                return response;
            }
        }

        /// <summary>
        /// 下载配方
        /// </summary>
        /// <param name="recipeItems">配方集合</param>
        /// <returns>下载是否成功</returns>
        public Response<bool> DownloadRecipe(List<RecipeItem> recipeItems)
        {
            Response<bool> response = new Response<bool>()
            {
                Data = false
            };

            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                // The whole list goes to RecipeManager in one call; success means only that no
                // exception was thrown.
                _server.RecipeManager.AddRecipeList(recipeItems);

                response.IsSuccess = true;
                response.Data = true;
            }
            catch (Exception ex)
            {
                Logger.Warn("DownloadRecipe 下载配方失败:" + ex.Message);
                response.Error = new Error() { Message = ex.Message };
            }
            return response;
        }

        /// <summary>
        /// 请求取消下载配方
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="recipeNo">配置编码</param>
        /// <returns>下载是否成功</returns>
        [Obsolete]
        public Response<bool> CancleRecipe(string equipmentCode, string recipeNo)
        {
            Response<bool> response = new Response<bool>()
            {
                Data = false
            };
            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                // Maps the RecipeManager result directly; Error is always filled, even on success.
                var iUpdateResult = _server.RecipeManager.CancleRecipe(equipmentCode, recipeNo);
                response.IsSuccess = iUpdateResult.IsSuccess;
                response.Data = iUpdateResult.IsSuccess;
                response.Error = new Error() { Message = iUpdateResult.ErrorMsg };
            }
            catch (Exception ex)
            {
                Logger.Warn("CancleRecipe 下载任务失败:" + ex.Message);
                response.Error = new Error() { Message = ex.Message };
            }
            return response;
        }

        /// <summary>
        /// 清除配方缓存
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <returns>更新结果与信息</returns>
        [Obsolete]
        public Response<bool> ClearRecipeCache(string equipmentCode)
        {
            Response<bool> response = new Response<bool>()
            {
                Data = false
            };
            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                var iMsg = _server.RecipeManager.ClearRecipeCache(equipmentCode);
                response.IsSuccess = iMsg.IsSuccess;
                response.Data = iMsg.IsSuccess;
                response.Error = new Error() { Message = iMsg.ErrorMsg };
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.ToString() };
            }
            return response;
        }

        /// <summary>
        /// 请求一个缓存中的配方
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="recipeNo">配方编码</param>
        /// <returns>配方实体</returns>
        public Response<RecipeItem> CallRecipe(string equipmentCode, string recipeNo)
        {
            Response<RecipeItem> response = new Response<RecipeItem>() { };
            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                // IsSuccess is set true whenever the call returns, even when no recipe was found
                // and Data is null; 5000 is passed through to EapCallRecipe.
                var recipeItem = _server.RecipeManager.EapCallRecipe(equipmentCode, recipeNo, 5000);
                response.IsSuccess = true;
                response.Data = recipeItem;
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.ToString() };
            }

            return response;
        }

        /// <summary>
        /// 设备请求下载配方
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="lot">批次</param>
        /// <param name="recipeFullName">配方全路径</param>
        /// <param name="recordName">配方项名</param>
        /// <returns></returns>
        public Response<bool> DeviceLoadRecipe(string equipmentCode, string lot, string recipeFullName, string recordName)
        {
            // Gets the task through LotCodeCallTask, so as a side effect the matching task is
            // marked 30 and cached. Its recipe parameters are then converted to a plain map and
            // written to the recipe record and tags through LoadValuesToTag. Data is
            // LoadValuesToTag's result and stays false on any path that throws.
            Response<bool> response = new Response<bool> { Data = false };
            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                var model = LotCodeCallTask(equipmentCode, lot)?.Data;
                if (model == null)
                {
                    // The not-found message is set but the method carries on, and a later
                    // exception replaces this Error with the exception text.
                    response.Error = new Error() { Message = "获取配方超时" };
                }

                var para = model?.EquipRecipeInfo.Paras;
                var dic = ParamsConverter(para);
                var result = LoadValuesToTag(recipeFullName, recordName, dic);
                response.Data = result;
            }
            catch (Exception ex)
            {
                response.Error = new Error { Message = ex.ToString() };
            }

            return response;
        }

        /// <summary>
        /// 设备请求下载配方
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="recipeFullName">配方全路径</param>
        /// <param name="recordName">配方项名</param>
        /// <returns></returns>
        [ScriptAttribute(VisibleLevel.Operator, "设备请求下载配方", "equipmentCode：设备编码，recipeFullName：配方全路径，recordName：配方项名称", "返回：下载是否成功（bool）")]
        [APIAttribute]
        public Response<bool> DeviceLoadRecipe(string equipmentCode, string recipeFullName, string recordName)
        {
            // Same as the lot-based overload, but takes the equipment's current cache item through
            // GetCacheItem, which does not change its DispatchStatus.
            Response<bool> response = new Response<bool> { Data = false };
            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                var model = _server.TaskScheduler.GetCacheItem(equipmentCode);
                if (model == null)
                {
                    response.Error = new Error() { Message = "获取配方超时" };
                }

                var para = model?.EquipRecipeInfo.Paras;
                var dic = ParamsConverter(para);
                var result = LoadValuesToTag(recipeFullName, recordName, dic);
                response.Data = result;
            }
            catch (Exception ex)
            {
                Logger.Warn("DeviceLoadRecipe 设备下载配方失败:" + ex.Message);
                response.Error = new Error { Message = ex.ToString() };
            }

            return response;
        }

        /// <summary>
        /// Runs a pipeline through the project's RecipeCommand: fetch the recipe's element names in
        /// order, build the value list in that order from dic, store it as the named record, then
        /// load that record to tags. Each step must succeed before the next runs. For elements
        /// [Temp, Speed] and dic {Speed: 5, Temp: null}, the record is written as ["0", 5].
        /// </summary>
        [ScriptAttribute(VisibleLevel.Operator,
            "配方词典根据配方的顺序下载到变量",
            "recipeFullName:配方全路径（string）,recordName:配方项名（string）,数据源键值对（Dictionary<string, object>）",
            "返回：结果实体（Response<bool>）")]
        [APIAttribute]
        public bool LoadValuesToTag(string recipeFullName, string recordName, Dictionary<string, object> dic)
        {
            if (!_server.IsRunning)
            {
                return false;
            }

            Logger.Trace("recipeFullName:" + recipeFullName + ",recordName:" + recordName + "执行下发配方！");
            // A null or empty source returns false before any RecipeCommand lookup.
            if (dic == null || !dic.Any())
            {
                Logger.Warn("recipeFullName:" + recipeFullName + ",recordName:" + recordName + "下发数据源为空！");
                return false;
            }

            try
            {
                var elements = GetElements(recipeFullName);
                if (elements == null || !elements.Any())
                {
                    Logger.Warn(recipeFullName + "配方项为空！");
                    return false;
                }

                // Values follow the recipe's element order, not dic's key order. GetRecordValues
                // stops at the first element dic lacks, so the record may receive only a leading
                // part of the elements.
                var values = GetRecordValues(dic, elements);
                if (values == null)
                {
                    Logger.Warn(recipeFullName + "匹配配方的顺序为空！");
                    return false;
                }

                // Tags are loaded only after SetRecordValues reports true; a false result skips
                // the load and logs the failure.
                if (SetRecipeRecord(recipeFullName, recordName, values))
                {
                    return RecipLoadtoTags(recipeFullName, recordName);
                }
                Logger.Warn("recipeFullName:" + recipeFullName + ",recordName:" + recordName + "修改配方值失败！");
            }
            catch (Exception ex)
            {
                // Reflection failures end up here. Exceptions thrown inside RecipeCommand arrive
                // wrapped in TargetInvocationException by MethodInfo.Invoke, so ex.Message is the
                // wrapper's message.
                Logger.Warn("recipeFullName:" + recipeFullName + ",recordName:" + recordName +
                                     "修改配方值失败！，错误信息:" + ex.Message);
            }

            return false;
        }

        #region 反射调用RecipeManager 的方法
        /// <summary>
        /// Looks up the command registered as RecipeCommand and calls its public SetRecordValues
        /// method by name with (recipeName, recordName, values). Because the call is bound at run
        /// time, renaming that method or changing its parameters breaks this only when it runs. Any
        /// non-bool return counts as failure.
        /// </summary>
        private bool SetRecipeRecord(string recipeName, string recordName, List<object> values)
        {
            // A missing RecipeCommand makes the reflection chain below throw, which
            // LoadValuesToTag's catch logs. GetMethod by name alone throws AmbiguousMatchException
            // if the command ever has two public overloads of the method.
            _project.Commands.TryGetValue("RecipeCommand", out IBaseCommand command);
            object[] param = new object[] { recipeName, recordName, values };
            var returnObj = command.GetType()
                .GetMethod("SetRecordValues")
                .Invoke(command, param);
            if (returnObj is bool)
            {
                bool b = (bool)returnObj;
                return b;
            }
            return false;
        }

        /// <summary>
        /// Second reflective step: calls LoadToTag(recipeName, recordName) on RecipeCommand so that
        /// the record written by SetRecipeRecord reaches the tags. Non-bool returns count as
        /// failure.
        /// </summary>
        private bool RecipLoadtoTags(string recipeName, string recordName)
        {
            _project.Commands.TryGetValue("RecipeCommand", out IBaseCommand command);
            object[] param = new object[] { recipeName, recordName };
            var returnObj = command.GetType()
                .GetMethod("LoadToTag")
                .Invoke(command, param);
            if (returnObj is bool)
            {
                bool b = (bool)returnObj;
                return b;
            }
            return false;
        }

        /// <summary>
        /// Calls RecipeCommand.GetElements(recipeName) and accepts only a string[]. Any other
        /// return type, such as a list, becomes null, which LoadValuesToTag treats as an empty
        /// recipe.
        /// </summary>
        private string[] GetElements(string recipeName)
        {
            _project.Commands.TryGetValue("RecipeCommand", out IBaseCommand command);
            object[] param = new object[] { recipeName };
            var returnObj = command.GetType()
                .GetMethod("GetElements")
                .Invoke(command, param);
            return returnObj as string[];
        }
        #endregion

        /// <summary>
        /// Walks the elements in recipe order and collects para's value for each, substituting the
        /// string "0" for a null value. It stops at the first element missing from para and returns
        /// what it has, so it never returns null. For elements [A, B, C] and para {A: 1, C: 3}, the
        /// result is [1], because B is missing and C is never reached.
        /// </summary>
        private List<object> GetRecordValues(Dictionary<string, object> para, string[] elements)
        {
            List<object> listValue = new List<object>();
            foreach (var element in elements)
            {
                if (para.ContainsKey(element))
                {
                    object o = para[element] == null ? "0" : para[element];
                    listValue.Add(o);
                }
                else
                {
                    return listValue;
                }
            }
            return listValue;
        }

        /// <summary>
        /// Direct pass-through to RecipeManager.GetRecipeItem, with no running check.
        /// </summary>
        public RecipeItem GetRecipeFromClient(string equipmentCode, string recipeNo)
        {
            return _server.RecipeManager.GetRecipeItem(equipmentCode, recipeNo);
        }

        /// <summary>
        /// 获取指定设备变量值
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="tagName">变量名</param>
        /// <returns>结果实体</returns>
        [APIAttribute("获取指定设备变量值", "结果实体", "生产任务实体集合")]
        public Response<object> GetValueFromTag(string equipmentCode, string tagName)
        {
            Response<object> response = new Response<object>();

            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                // Any null return from DeviceHelper is reported as the variable-not-found error.
                var tag = DeviceHelper.GetTagValue(equipmentCode, tagName);
                if (tag != null)
                {
                    response.Data = tag;
                    response.IsSuccess = true;
                    return response;
                }
                else
                {
                    response.Error = new Error() { Message = "没找到该变量!" };
                }
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.ToString() };
            }
            return response;
        }

        /// <summary>
        /// 获取设备的所有变量
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <returns>结果实体</returns>
        [APIAttribute("获取设备的所有变量", "结果实体", "设备编码")]
        public Response<object> GetEquipmentTags(string equipmentCode)
        {
            Response<object> response = new Response<object>();

            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                var eqpt = DeviceHelper.GetDevice(equipmentCode);
                if (eqpt != null)
                {
                    // The lambda is invoked immediately, so this behaves like inline code. Each
                    // IoTag becomes an anonymous object with Name and Description; for IRealTag
                    // tags it also carries MaxValue and the MixValue property, which holds
                    // MinValue, and for other tags both are null.
                    return new Func<Response<object>>(() =>
                    {
                        var tags = eqpt.IoTags.Values.Select(m => new
                        {
                            Name = m.Name,
                            Description = m.Description,
                            MaxValue = (m is IRealTag) ? (m as IRealTag)?.MaxValue : null,
                            MixValue = (m is IRealTag) ? (m as IRealTag)?.MinValue : null,
                        }).ToList();
                        response.Data = tags;
                        response.IsSuccess = true;
                        return response;
                    })();
                }
                else
                {
                    response.Error = new Error() { Message = "设备不存在!" };
                }
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.ToString() };
            }
            return response;
        }

        /// <summary>
        /// 获取设备的所有tag全路径
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <returns>结果实体</returns>
        [APIAttribute("获取设备的所有tag全路径", "结果实体", "设备编码")]
        public Response<object> GetEquipmentTagFullNames(string equipmentCode)
        {
            Response<object> response = new Response<object>();

            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                var eqpt = DeviceHelper.GetDevice(equipmentCode);
                if (eqpt != null)
                {
                    return new Func<Response<object>>(() =>
                    {
                        // Same projection as GetEquipmentTags, but with each tag's FullName
                        // instead of its Name, for callers that address tags by full path.
                        var tags = eqpt.IoTags.Values.Select(m => new
                        {
                            FullName = m.FullName,
                            Description = m.Description,
                            MaxValue = (m is IRealTag) ? (m as IRealTag)?.MaxValue : null,
                            MixValue = (m is IRealTag) ? (m as IRealTag)?.MinValue : null,
                        }).ToList();
                        response.Data = tags;
                        response.IsSuccess = true;
                        return response;
                    })();
                }
                else
                {
                    response.Error = new Error() { Message = "设备不存在!" };
                }
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.ToString() };
            }
            return response;
        }

        /// <summary>
        /// 设备是否上线
        /// </summary>
        /// <param name="equipmentCode"></param>
        /// <returns></returns>
        public Response<bool> GetEquipmentState(string equipmentCode)
        {
            Response<bool> response = new Response<bool>();

            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                // Reads the device's State tag and converts it with Convert.ToBoolean. A bool or a
                // number converts (1 gives true, 0 gives false), as do the strings True and False;
                // a string such as "1" throws FormatException and ends in the catch with IsSuccess
                // false.
                var tag = DeviceHelper.GetTagValue(equipmentCode, "State");
                if (tag != null)
                {
                    bool result = Convert.ToBoolean(tag);
                    response.Data = result;
                    response.IsSuccess = true;
                    return response;
                }
                else
                {
                    response.Error = new Error() { Message = "没找到该变量!" };
                }
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.ToString() };
            }
            return response;
        }

        /// <summary>
        /// 根据设备类型获取该类设备的信息集合
        /// </summary>
        /// <param name="mesModel">设备类型</param>
        /// <returns>结果实体</returns>
        [APIAttribute("根据设备类型获取该类设备的信息集合", "结果实体", "设备类型")]
        public Response<List<DeviceInfo>> GetEquipmentbyModel(string mesModel)
        {
            Response<List<DeviceInfo>> response = new Response<List<DeviceInfo>>();
            if (!_server.IsRunning)
            {
                return response;
            }
            try
            {
                // Only a null collection is reported as not found; an empty one returns success
                // with an empty list. Each device is reduced to AssetsCode, MesModel and
                // MesDeviceName.
                var tag = DeviceHelper.GetDevices(mesModel);
                if (tag != null)
                {
                    List<DeviceInfo> deviceInfos = new List<DeviceInfo>();
                    foreach (var device in tag)
                    {
                        DeviceInfo deviceInfo = new DeviceInfo()
                        {
                            AssetsCode = device.AssetsCode,
                            MesModel = device.MesModel,
                            MesDeviceName = device.MesDeviceName
                        };
                        deviceInfos.Add(deviceInfo);
                    }
                    response.Data = deviceInfos;
                    response.IsSuccess = true;
                    return response;
                }
                else
                {
                    response.Error = new Error() { Message = "没找该类型的设备!" };
                }
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.ToString() };
            }
            return response;
        }

        public void UpdateCache()
        {
        }

        public void GetClientCache()
        {
            // Asks the scheduler to request its cache from the server; no running check is made.
            _server.TaskScheduler.RequsetFromServer();
        }
        /// <summary>
        /// 获取設備是否停機
        /// </summary>
        /// <param name="equipmentCode"></param>
        /// <returns></returns>
        [APIAttribute("MES停机", "执行结果", "设备编码")]
        public bool GetMesIsStop(string equipmentCode)
        {
            // Reads the in-memory flag set by SetMesDeviceStatus on this instance. A code that was
            // never set, or any call while stopped, returns false and so reads as not stopped. The
            // flags are not persisted by this class and start empty with each new instance.
            if (!_server.IsRunning)
            {
                return false;
            }

            if (mesIsStopStatus.ContainsKey(equipmentCode))
            {
                return mesIsStopStatus[equipmentCode];
            }
            Logger.Info("没有该设备编码:" + equipmentCode + "执行停机的结果");
            return false;
        }

        /// <summary>
        /// The request is logged before the running check. While the server is stopped the flag is
        /// not stored, and the response comes back with default IsSuccess.
        /// </summary>
        [APIAttribute("MES设置设备开停机状态", "空", "设备编码", "停机状态true:停机,false:运行")]
        public Response<object> SetMesDeviceStatus(string equipmentCode, bool status)
        {
            Logger.Info($"收到MES停机控制请求,设备编码是:{equipmentCode},停机状态是:{status}");
            Response<object> response = new Response<object>();
            if (!_server.IsRunning)
            {
                return response;
            }
            try
            {
                // Inserts or overwrites. SetMesDeviceStatus("E1", true) followed by
                // SetMesDeviceStatus("E1", false) leaves E1 running, and GetMesIsStop("E1") then
                // returns false.
                if (mesIsStopStatus.ContainsKey(equipmentCode))
                {
                    mesIsStopStatus[equipmentCode] = status;
                }
                else
                {
                    mesIsStopStatus.Add(equipmentCode, status);
                }
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.ToString() };
                return response;
            }
            // Success is a new response with no Data.
            return new Response<object>() { IsSuccess = true };
        }

        public void SyncMesDeviceStatus(string[] quipmentCode)
        {
        }

        /// <summary>
        /// For each requested item, the first tag whose Name or ExtendedDomain equals it
        /// contributes {name, value, qualityStamp}. Unmatched items are skipped silently, so the
        /// result can be shorter than recipeItems and positions need not line up; pair values with
        /// requests by the name field.
        /// </summary>
        [APIAttribute("获取实时工艺参数", "工艺参数名与值的键值对", "设备编码", "配方项")]
        public Response<List<object>> GetRTRecipeValue(string equipmentCode, string[] recipeItems)
        {
            Response<List<object>> response = new Response<List<object>>();
            if (!_server.IsRunning)
            {
                return response;
            }

            List<object> obj = new List<object>();
            var daqmanager = _project.Objects["IO"] as DAQManager;
            try
            {
                var device = daqmanager.Devices.Values.Where(m => m.AssetsCode == equipmentCode)
                        .FirstOrDefault();
                if (device != null)
                {
                    foreach (var item in recipeItems)
                    {
                        // Name and ExtendedDomain are tried in one predicate, and a tag matched
                        // through its ExtendedDomain is still reported under its Name.
                        var tag = device.IoTags.Values.Where(t => t.Name == item || t.ExtendedDomain == item).FirstOrDefault();
                        if (tag != null)
                        {
                            obj.Add(new { name = tag.Name, value = tag.Value, qualityStamp = tag.QualityStamp });
                        }
                    }
                    response.IsSuccess = true;
                    response.Data = obj;
                    return response;
                }
                else
                {
                    response.IsSuccess = false;
                    response.Error = new Error() { Message = "设备不存在" };
                }
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.Message };
            }
            return response;
        }

        public List<String> GetKeyParameter(string equipmenetCode)
        {
            return new List<string>();
        }

        /// <summary>
        /// 传递扫描编码
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="barcode">条形码值</param>
        /// <returns>结果实体</returns>
        [APIAttribute("传递扫描编码", "结果实体", "设备编码", "条形码值")]
        public Response<bool> DownloadBarcode(string equipmentCode, string barcode)
        {
            Response<bool> response = new Response<bool>()
            {
                Data = false
            };

            if (!_server.IsRunning)
            {
                return response;
            }

            try
            {
                // The barcode goes to the device tag literally named barcode, and success is
                // reported once the Value assignment returns.
                var barcodeTag = DeviceHelper.GetTag(equipmentCode, "barcode");
                if (barcodeTag != null)
                {
                    barcodeTag.Value = barcode;
                    response.IsSuccess = true;
                    response.Data = true;
                    return response;
                }
                else
                {
                    response.Error = new Error() { Message = "没找到该变量!" };
                }
            }
            catch (Exception ex)
            {
                response.Error = new Error() { Message = ex.Message };
            }
            return response;
        }

        /// <summary>
        /// 上机动作
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="lot">lot</param>
        /// <param name="qty">pnl数量</param>
        /// <returns>结果实体</returns>
        [ScriptAttribute(VisibleLevel.Operator, "上机动作", "equipmentCode：设备编码（string）,lot:批次号（string）,qty：数量（int）", "返回：结果实体（bool）")]
        [APIAttribute("TackIn 上机动作", "结果实体", "设备编码", "条形码值", "qty pnl数量")]
        public bool TrackIn(string equipmentCode, string lot, int qty)
        {
            // Refreshes the MES resource, then sets the lot's task status to 50 before checking
            // the equipment or calling MES. The status therefore changes even when the track-in is
            // later rejected, and a failed status update is only logged. The return value is MES's
            // own IsSuccess; failures of the equipment check, the MES request or the resource
            // lookup raise EapCmdErrorEvent with the method name and the arguments as strings.
            if (!_server.IsRunning)
            {
                return false;
            }

            // Unlike TrackOut and MoveIn, this refreshes _mesUrlResource on every call. A resource
            // found here is then also used by those methods.
            _mesUrlResource = GetUrlResource();
            var invoke = UpdateTaskStatus(equipmentCode, lot, 50);
            if (_mesUrlResource?.MesServerUrl != null)
            {
                if (!CheckEquipmentExist(equipmentCode, "TrackIn"))
                {
                    // The event gets the method name both as its first argument and inside the
                    // args, together with the call's parameters as strings.
                    _server.EapCmdErrorEvent?.Invoke( // 触发事件
                        "TrackIn",
                        new EapCmdEventArgs
                        {
                            Method = "TrackIn",
                            Paras = new Dictionary<string, string>
                        {
                            {"equipmentCode",equipmentCode},
                            {"lot",lot},
                            {"qty",qty.ToString()},
                        },
                            ErrorMsg = "工程无该设备"
                        });
                    return false;
                }
                if (!invoke.IsSuccess || !invoke.Data)
                {
                    Logger.Info($"更新指定生产任务状态失败：equipmentCode：{equipmentCode},lot：{lot},qty：{qty}");
                }
                // 调用Mes上机
                EapTrackIn trackIn = new EapTrackIn(equipmentCode, lot, qty);
                MesResponse<TrackResopne> response = ApiHelper.Post<MesResponse<TrackResopne>>(_mesUrlResource.MesServerUrl, trackIn, 30000);
                // A response that succeeds with a null Result drops to the final return false
                // without raising the error event.
                if (response != null && response.Success)
                {
                    TrackResopne trackResopne = response.Result;
                    if (trackResopne != null)
                    {
                        // MES may return an Error text together with IsSuccess true; the text is
                        // logged either way and does not change the result.
                        if (!string.IsNullOrEmpty(trackResopne.Error))
                        {
                            Logger.Info(trackResopne.Error ?? "");
                        }

                        if (trackResopne.IsSuccess)
                        {
                            Logger.Info($"设备编码:{equipmentCode},批次号：{lot}，数量：{qty}，TrackIn成功");
                        }

                        return trackResopne.IsSuccess;
                    }
                }
                else
                {
                    _server.EapCmdErrorEvent?.Invoke( // 触发事件
                      "TrackIn",
                      new EapCmdEventArgs
                      {
                          Method = "TrackIn",
                          Paras = new Dictionary<string, string>
                        {
                            {"equipmentCode",equipmentCode},
                            {"lot",lot},
                            {"qty",qty.ToString()},
                        },
                          ErrorMsg = response?.Message
                      });
                    Logger.Info("TrackIn失败:equipmentCode:" + equipmentCode + "," + response?.Message);
                }
            }
            else
            {
                _server.EapCmdErrorEvent?.Invoke( // 触发事件
                  "TrackIn",
                  new EapCmdEventArgs
                  {
                      Method = "TrackIn",
                      Paras = new Dictionary<string, string>
                        {
                            {"equipmentCode",equipmentCode},
                            {"lot",lot},
                            {"qty",qty.ToString()},
                        },
                      ErrorMsg = "Mes资源不存在"
                  });
                Logger.Warn("Mes资源不存在");
            }

            return false;
        }

        /// <summary>
        /// 上机动作
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="lot">lot</param>
        /// <param name="qty">pnl数量</param>
        /// <returns>结果实体</returns>
        [ScriptAttribute(VisibleLevel.Operator, "上机动作", "equipmentCode：设备编码（string）,lot:批次号（string）,qty：数量（int）", "返回：结果实体（bool）")]
        [APIAttribute("TackIn 上机动作", "结果实体", "设备编码", "条形码值", "qty pnl数量")]
        public TrackResopne TrackInEntity(string equipmentCode, string lot, int qty)
        {
            // Same MES track-in as TrackIn, but the status is set to 30 instead of 50, no error
            // events are raised, and the MES result object is returned instead of a bool. On
            // failure paths the caller gets a fresh empty TrackResopne. The exception is a
            // successful MES response with a null Result, which makes the method return null.
            TrackResopne trackResopne = new TrackResopne();
            if (!_server.IsRunning)
            {
                return trackResopne;
            }

            _mesUrlResource = GetUrlResource();
            var invoke = UpdateTaskStatus(equipmentCode, lot, 30);
            if (_mesUrlResource?.MesServerUrl != null)
            {
                // The name passed to the existence check is TrackIn, so log lines from here look
                // like TrackIn's.
                if (!CheckEquipmentExist(equipmentCode, "TrackIn"))
                {
                    return trackResopne;
                }
                if (!invoke.IsSuccess || !invoke.Data)
                {
                    Logger.Info($"更新指定生产任务状态失败：equipmentCode：{equipmentCode},lot：{lot},qty：{qty}");
                }
                // 调用Mes上机
                EapTrackIn trackIn = new EapTrackIn(equipmentCode, lot, qty);
                MesResponse<TrackResopne> response = ApiHelper.Post<MesResponse<TrackResopne>>(_mesUrlResource.MesServerUrl, trackIn, 30000);
                if (response != null && response.Success)
                {
                    trackResopne = response.Result;
                    if (trackResopne != null)
                    {
                        if (!string.IsNullOrEmpty(trackResopne.Error))
                        {
                            Logger.Info(trackResopne.Error ?? "");
                        }

                        if (trackResopne.IsSuccess)
                        {
                            Logger.Info($"设备编码:{equipmentCode},批次号：{lot}，数量：{qty}，TrackIn成功");
                        }

                        return trackResopne;
                    }
                }
                else
                {
                    Logger.Info("TrackIn失败:equipmentCode:" + equipmentCode + "," + response?.Message);
                }
            }
            else
            {
                Logger.Warn("Mes资源不存在");
            }
            return trackResopne;
        }

        /// <summary>
        /// 下机动作
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="lot">lot</param>
        /// <param name="qty">数量</param>
        /// <param name="state">状态</param>
        /// <returns>结果实体</returns>
        [ScriptAttribute(VisibleLevel.Operator, "下机动作", "equipmentCode:设备编码（string）,lot:批次号（string）,qty:数量（int）,state:状态（int）0：正常；1：异常", "返回：结果实体（Response<bool>）")]
        [APIAttribute("下机动作", "结果实体", "设备编码", "条形码值")]
        public bool TrackOut(string equipmentCode, string lot, int qty, int state)
        {
            // Uses _mesUrlResource as last set by Init or a TrackIn call. The order differs from
            // TrackIn: the MES call comes first, and the status is set to 40 only after MES
            // returns a non-null result, whether or not that result reports success. A failed
            // status update raises EapCmdErrorEvent but does not change the returned value.
            if (!_server.IsRunning)
            {
                return false;
            }

            if (_mesUrlResource?.MesServerUrl != null)
            {
                if (!CheckEquipmentExist(equipmentCode, "TrackOut"))
                {
                    _server.EapCmdErrorEvent?.Invoke( // 触发事件
                      "TrackOut",
                      new EapCmdEventArgs
                      {
                          Method = "TrackOut",
                          Paras = new Dictionary<string, string>
                        {
                            {"equipmentCode",equipmentCode},
                            {"lot",lot},
                            {"qty",qty.ToString()},
                            {"state",state.ToString()},
                        },
                          ErrorMsg = "工程无该设备"
                      });
                    return false;
                }

                // state is forwarded to MES; the ScriptAttribute documents 0 as normal and 1 as
                // abnormal.
                EapTrackOut trackOut = new EapTrackOut(equipmentCode, lot, qty, state);
                MesResponse<TrackResopne> response = ApiHelper.Post<MesResponse<TrackResopne>>(_mesUrlResource.MesServerUrl, trackOut, 30000);
                if (response != null && response.Success)
                {
                    TrackResopne trackResopne = response.Result;
                    if (trackResopne != null)
                    {
                        if (!string.IsNullOrEmpty(trackResopne.Error))
                        {
                            Logger.Info(trackResopne.Error ?? "");
                        }

                        if (trackResopne.IsSuccess)
                        {
                            Logger.Info($"设备编码:{equipmentCode},批次号：{lot}，数量：{qty}，状态：{state}，TrackOut成功");
                        }

                        // Runs after any non-null MES result, including one with IsSuccess false.
                        var invoke = UpdateTaskStatus(equipmentCode, lot, 40);
                        if (!invoke.IsSuccess || !invoke.Data)
                        {
                            _server.EapCmdErrorEvent?.Invoke( // 触发事件
                             "TrackOut",
                             new EapCmdEventArgs
                             {
                                 Method = "TrackOut",
                                 Paras = new Dictionary<string, string>
                        {
                            {"equipmentCode",equipmentCode},
                            {"lot",lot},
                            {"qty",qty.ToString()},
                            {"state",state.ToString()},
                        },
                                 ErrorMsg = "更新指定生产任务状态失败"
                             });
                            Logger.Info($"更新指定生产任务状态失败：equipmentCode：{equipmentCode},lot：{lot},qty：{qty}");
                        }

                        return trackResopne.IsSuccess;
                    }
                }
                else
                {
                    _server.EapCmdErrorEvent?.Invoke( // 触发事件
                      "TrackOut",
                      new EapCmdEventArgs
                      {
                          Method = "TrackOut",
                          Paras = new Dictionary<string, string>
                        {
                            {"equipmentCode",equipmentCode},
                            {"lot",lot},
                            {"qty",qty.ToString()},
                            {"state",state.ToString()},
                        },
                          ErrorMsg = response?.Message
                      });
                    Logger.Info("TrackOut失败:" + response?.Message);
                }
            }
            else
            {
                _server.EapCmdErrorEvent?.Invoke( // 触发事件
                  "TrackOut",
                  new EapCmdEventArgs
                  {
                      Method = "TrackOut",
                      Paras = new Dictionary<string, string>
                        {
                            {"equipmentCode",equipmentCode},
                            {"lot",lot},
                            {"qty",qty.ToString()},
                            {"state",state.ToString()},
                        },
                      ErrorMsg = "Mes资源不存在"
                  });
                Logger.Warn("Mes资源不存在");
            }
            return false;
        }

        /// <summary>
        /// 触发进站
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="lot">批次号</param>
        /// <returns></returns>
        [ScriptAttribute(VisibleLevel.Operator, "触发进站", "equipmentCode:设备编码（string）,lot:批次号（string）", "返回：结果实体（Response<bool>）")]
        [APIAttribute("MoveIn 触发进站", "结果实体", "设备编码", "条形码值")]
        public bool MoveIn(string equipmentCode, string lot)
        {
            // MES move-in with no task status change and no error events. An unknown equipment, a
            // missing resource or a failed request all just return false, with the reason only in
            // the log.
            if (!_server.IsRunning)
            {
                return false;
            }

            if (_mesUrlResource?.MesServerUrl != null)
            {
                if (!CheckEquipmentExist(equipmentCode, "MoveIn"))
                {
                    return false;
                }

                // 调用Mes进站
                EapMoveIn moveIn = new EapMoveIn(equipmentCode, lot);
                MesResponse<TrackResopne> response = ApiHelper.Post<MesResponse<TrackResopne>>(_mesUrlResource.MesServerUrl, moveIn, 30000);
                // A successful response with a null Result falls through to the final false.
                if (response != null && response.Success)
                {
                    TrackResopne trackResopne = response.Result;
                    if (trackResopne != null)
                    {
                        if (!string.IsNullOrEmpty(trackResopne.Error))
                        {
                            Logger.Info(trackResopne.Error ?? "");
                        }

                        if (trackResopne.IsSuccess)
                        {
                            Logger.Info("设备编码:" + equipmentCode + ",批次号：" + lot + "，MoveIn成功");
                        }

                        return trackResopne.IsSuccess;
                    }
                }
                else
                {
                    Logger.Info("MoveIn失败:" + response?.Message);
                }
            }
            else
            {
                Logger.Warn("Mes资源不存在");
            }

            return false;
        }

        /// <summary>
        /// 触发出站
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="lot">批次号</param>
        /// <returns></returns>
        [ScriptAttribute(VisibleLevel.Operator, "触发出站", "equipmentCode:设备编码（string）,lot:批次号（string）", "返回：结果实体（Response<bool>）")]
        [APIAttribute("触发出站", "结果实体", "设备编码", "条形码值")]
        public bool MoveOut(string equipmentCode, string lot)
        {
            // Mirror of MoveIn using EapMoveOut, with the same result rules and no status update.
            if (!_server.IsRunning)
            {
                return false;
            }

            if (_mesUrlResource?.MesServerUrl != null)
            {
                if (!CheckEquipmentExist(equipmentCode, "MoveOut"))
                {
                    return false;
                }

                // 调用Mes出站
                EapMoveOut moveOut = new EapMoveOut(equipmentCode, lot);
                MesResponse<TrackResopne> response = ApiHelper.Post<MesResponse<TrackResopne>>(_mesUrlResource.MesServerUrl, moveOut, 30000);
                if (response != null && response.Success)
                {
                    TrackResopne trackResopne = response.Result;
                    if (trackResopne != null)
                    {
                        if (!string.IsNullOrEmpty(trackResopne.Error))
                        {
                            Logger.Info(trackResopne.Error ?? "");
                        }

                        if (trackResopne.IsSuccess)
                        {
                            Logger.Info("设备编码:" + equipmentCode + ",批次号：" + lot + "，MoveOut成功");
                        }

                        return trackResopne.IsSuccess;
                    }
                }
                else
                {
                    Logger.Info("MoveOut失败:" + response?.Message);
                }
            }
            else
            {
                Logger.Warn("Mes资源不存在");
            }

            return false;
        }

        /// <summary>
        /// 获取设备缓存的生产任务
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <returns>生产任务词典</returns>
        [ScriptAttribute(VisibleLevel.Operator, "获取设备缓存的生产任务", "equipmentCode:设备编码（string）", "返回：生产任务词典（TaskItem）")]
        [APIAttribute]
        public Dictionary<string, object> GetCacheTask(string equipmentCode)
        {

            // Returns the equipment's current cache item as a property map. A stopped server, an
            // unknown equipment and an empty cache all give the same empty dictionary, so callers
            // must treat empty as not available and look in the log for the reason.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (!_server.IsRunning)
            {
                return dic;
            }

            if (!CheckEquipmentExist(equipmentCode, "GetCacheTask"))
            {
                return dic;
            }

            var executeData = _server.TaskScheduler.GetCacheItem(equipmentCode);
            if (executeData == null)
            {
                Logger.Warn("没找到该设备:" + equipmentCode + "的缓存任务");
                return dic;
            }

            dic = executeData.ObjectToMap();
            return dic;
        }

        /// <summary>
        /// 通过Lot号获取设备缓存的生产任务
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="lot">批次号</param>
        /// <returns>生产任务词典</returns>
        [ScriptAttribute(VisibleLevel.Operator, "通过Lot号获取设备缓存的生产任务", "equipmentCode:设备编码（string），lot:批次号（string）", "返回：生产任务词典（TaskItem）")]
        [APIAttribute]
        public Dictionary<string, object> GetCacheTaskbyLotCode(string equipmentCode, string lot)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // The lot is validated before the running check, so a missing lot is logged even while
            // the server is stopped.
            if (string.IsNullOrEmpty(lot))
            {
                Logger.Warn("缺少批次号，无法找到缓存任务！");
                return dic;
            }
            if (!_server.IsRunning)
            {
                return dic;
            }

            if (!CheckEquipmentExist(equipmentCode, "GetCacheTaskbyLotCode"))
            {
                return dic;
            }
            // Looks up by both equipment and lot, so another lot's task for the same equipment is
            // never returned.
            var data = _server.TaskScheduler.GetCacheItem(equipmentCode, lot);
            if (data == null)
            {
                Logger.Warn("没找到该设备:" + equipmentCode + "的缓存任务");
                return dic;
            }

            dic = data.ObjectToMap();
            return dic;
        }

        /// <summary>
        /// 通过PnlCode获取设备缓存的生产任务
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="pnlCode">PnlCode</param>
        /// <returns>生产任务词典</returns>
        [ScriptAttribute(VisibleLevel.Operator, "通过PnlCode获取设备缓存的生产任务", "equipmentCode:设备编码（string），lot:批次号（string）", "返回：生产任务词典（TaskItem）")]
        [APIAttribute]
        public Dictionary<string, object> GetCacheTaskbyBardCode(string equipmentCode, string pnlCode)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (string.IsNullOrEmpty(pnlCode))
            {
                Logger.Warn("缺少PnlCode，无法找到缓存任务！");
                return dic;
            }
            if (!_server.IsRunning)
            {
                return dic;
            }

            if (!CheckEquipmentExist(equipmentCode, "GetCacheTaskbyBardCode"))
            {
                return dic;
            }
            // Looks the task up by pnlCode among this equipment's tasks.
            var data = _server.TaskScheduler.GetTaskItembyBarcode(equipmentCode, pnlCode);
            if (data == null)
            {
                Logger.Warn("没找到该设备:" + equipmentCode + "的缓存任务");
                return dic;
            }

            dic = data.ObjectToMap();
            return dic;
        }

        /// <summary>
        /// 通过PnlCode获取设备当前的配方参数
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="pnlCode">PnlCode</param>
        /// <returns>配方参数词典</returns>
        [ScriptAttribute(VisibleLevel.Operator, "通过PnlCode获取设备当前的配方参数", "equipmentCode:设备编码（string），lot:批次号（string）", "返回：配方参数词典（Dictionary<string, object>）")]
        [APIAttribute]
        public Dictionary<string, object> GetCacheRecipebyBardCode(string equipmentCode, string pnlCode)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (string.IsNullOrEmpty(pnlCode))
            {
                Logger.Warn("缺少PnlCode，无法找到缓存任务！");
                return dic;
            }
            if (!_server.IsRunning)
            {
                return dic;
            }

            if (!CheckEquipmentExist(equipmentCode, "GetCacheTaskbyBardCode"))
            {
                return dic;
            }
            // Flattens the recipe parameters of the task found by pnlCode: each key maps to its
            // ParaValue's Value, and a null ParaValue gives a null entry. For Paras {Temp:
            // ParaValue with Value 180}, the result is {Temp: 180}.
            var data = _server.TaskScheduler.GetTaskItembyBarcode(equipmentCode, pnlCode)?.EquipRecipeInfo?.Paras;
            if (data == null)
            {
                Logger.Warn("没找到该设备:" + equipmentCode + "的配方参数");
                return new Dictionary<string, object>();
            }
            foreach (var item in data)
            {
                dic[item.Key] = item.Value?.Value;
            }

            return dic;
        }

        /// <summary>
        /// 获取设备当前的配方参数
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <returns>配方参数词典</returns>
        [ScriptAttribute(VisibleLevel.Operator, "获取设备当前的配方参数", "equipmentCode:设备编码（string）", "返回：配方参数词典（Dictionary<string, object>）")]
        [APIAttribute]
        public Dictionary<string, object> GetCacheRecipePara(string equipmentCode)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (!_server.IsRunning)
            {
                return dic;
            }

            if (!CheckEquipmentExist(equipmentCode, "GetCacheRecipePara"))
            {
                return dic;
            }
            // Same flattening as GetCacheRecipebyBardCode, taken from the equipment's current
            // cache item.
            var data = _server.TaskScheduler.GetCacheItem(equipmentCode)?.EquipRecipeInfo?.Paras;
            if (data == null)
            {
                Logger.Warn("没找到该设备:" + equipmentCode + "的配方参数");
                return new Dictionary<string, object>();
            }
            foreach (var item in data)
            {
                dic[item.Key] = item.Value?.Value;
            }

            return dic;
        }

        /// <summary>
        /// 根据Lot号获取设备当前的配方参数
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="lot">批次号</param>
        /// <returns>配方参数词典</returns>
        [ScriptAttribute(VisibleLevel.Operator, "根据Lot号获取设备当前的配方参数", "equipmentCode:设备编码（string）,Lot:批次号（string）", "返回：配方参数词典（TaskItem）")]
        [APIAttribute]
        public Dictionary<string, object> GetCacheRecipeParabyLot(string equipmentCode, string lot)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (!_server.IsRunning)
            {
                return dic;
            }

            if (!CheckEquipmentExist(equipmentCode, "GetCacheRecipeParabyLot"))
            {
                return dic;
            }
            // Same flattening, taken from the cache item that matches both equipment and lot.
            var data = _server.TaskScheduler.GetCacheItem(equipmentCode, lot)?.EquipRecipeInfo?.Paras;
            if (data == null)
            {
                Logger.Warn("没找到该设备:" + equipmentCode + "的配方参数");
                return new Dictionary<string, object>();
            }
            foreach (var item in data)
            {
                dic[item.Key] = item.Value?.Value;
            }

            return dic;
        }

        /// <summary>
        /// 获取设备当前的配方
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <returns>配方参数词典</returns>
        [ScriptAttribute(VisibleLevel.Operator, "获取设备当前的配方", "equipmentCode:设备编码（string）", "返回：配方词典（Dictionary<string, object>）")]
        [APIAttribute]
        public Dictionary<string, object> GetCacheRecipeInfo(string equipmentCode)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (!_server.IsRunning)
            {
                return dic;
            }

            if (!CheckEquipmentExist(equipmentCode, "GetCacheRecipeInfo"))
            {
                return dic;
            }
            var data = _server.TaskScheduler.GetCacheItem(equipmentCode);
            if (data == null)
            {
                Logger.Warn("没找到该设备:" + equipmentCode + "的配方");
                return new Dictionary<string, object>();
            }

            // Maps the whole EquipRecipeInfo, not only its Paras, so the result also contains the
            // recipe's other properties.
            dic = data.EquipRecipeInfo.ObjectToMap();
            return dic;
        }

        /// <summary>
        /// 获取设备当前的配方
        /// </summary>
        /// <param name="equipmentCode">设备编码</param>
        /// <param name="lot">批次号</param>
        /// <returns>配方参数词典</returns>
        [ScriptAttribute(VisibleLevel.Operator, "获取设备当前的配方", "equipmentCode:设备编码（string）,Lot:批次号（string）", "返回：配方词典（Dictionary<string, object>）")]
        [APIAttribute]
        public Dictionary<string, object> GetCacheRecipeInfobyLot(string equipmentCode, string lot)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // This method checks the project's controller status instead of _server.IsRunning. It
            // can therefore answer while the EAP server is stopped as long as the project is
            // running, and returns empty when the project is not running even if the server is.
            if (((IController)_project).Status != ControllerStatus.Running)
            {
                return dic;
            }

            if (!CheckEquipmentExist(equipmentCode, "GetCacheRecipeInfobyLot"))
            {
                return dic;
            }
            var data = _server.TaskScheduler.GetCacheItem(equipmentCode, lot);
            if (data == null)
            {
                Logger.Warn("没找到该设备:" + equipmentCode + "的配方");
                return new Dictionary<string, object>();
            }

            dic = data.EquipRecipeInfo.ObjectToMap();
            return dic;
        }

        /// <summary>
        /// Null gives an empty map; anything else goes through ObjectToMap. There is no running
        /// check, so this works while the server is stopped.
        /// </summary>
        public Dictionary<string, object> ObjConvertToDic(object obj)
        {
            if (obj == null)
            {
                return new Dictionary<string, object>();
            }

            return obj.ObjectToMap();
        }

        /// <summary>
        /// 把Json字符串转换成字典，可通过字典获取对象的值
        /// </summary>
        /// <param name="strContent">需转换的Json字符串</param>
        /// <returns>字典</returns>
        [ScriptAttribute(VisibleLevel.Operator, "把对象转换成字典，可通过字典获取对象的值", "strContent:需转换的对象（string）", "返回：字典（Dictionary<string,object>）")]
        [APIAttribute]
        public Dictionary<string, object> JsonStrToDic(string strContent)
        {
            // Null or empty text gives an empty dictionary; anything else is deserialized by
            // JsonHelper. There is no running check.
            if (string.IsNullOrEmpty(strContent))
            {
                return new Dictionary<string, object>();
            }

            return JsonHelper.JsonDeserialize<Dictionary<string, object>>(strContent);
        }

        /// <summary>
        /// 获取对象指定属性的值
        /// </summary>
        /// <param name="src">需读取的对象</param>
        /// <param name="propertyName">属性名</param>
        /// <returns>属性值</returns>
        [ScriptAttribute(VisibleLevel.Operator, "把对象转换成字典，可通过字典获取对象的值", "obj:需转换的对象（object），propertyName：属性名（string）", "返回：字典（Dictionary<string,object>）")]
        [APIAttribute]
        public string ObjGetPropertyValue(object src, string propertyName)
        {
            // Normalizes any input to a JToken by serializing it to JSON and parsing it back; a
            // string input is first treated as JSON text and deserialized to a dictionary. The
            // node is then read with TaskHelper.GetJsonNodeValue using propertyName. The return
            // differs by path: empty string when stopped or on exception, null when src is null.
            if (!_server.IsRunning)
            {
                return string.Empty;
            }

            if (src == null)
            {
                Logger.Info("src is null");
                return null;
            }

            try
            {
                if (src is string)
                {
                    var jsonstr = (string)src;
                    src = JsonHelper.JsonDeserialize<Dictionary<string, object>>(jsonstr);
                }
                // The serialize-then-parse round trip lets dictionaries, task objects and other
                // types all be read the same way by GetJsonNodeValue.
                var jsonObj = JToken.Parse(JsonHelper.JsonSerialize(src));
                if (jsonObj == null)
                {
                    Logger.Info("ObjGetPropertyValue obj is null");
                    return null;
                }
                var value = TaskHelper.GetJsonNodeValue(jsonObj, propertyName);
                // Each successful read is logged at Info level together with its value.
                Logger.Info("ObjGetPropertyValue value=" + value);
                return value;
            }
            catch (Exception ex)
            {
                Logger.Warn("ObjGetPropertyValue ex" + ex.Message);
            }

            return string.Empty;
        }

        /// <summary>
        /// 比较缓存配方参数与设备配方参数，可通过字典获取对象的值
        /// </summary>
        /// <param name="des">校验的目标</param>
        /// <param name="source">校验的数据源</param>
        /// <returns>校验结果</returns>
        [ScriptAttribute(VisibleLevel.Operator, "比较缓存配方参数与设备配方参数，可通过字典获取对象的值", "des:校验的目标（Dictionary<string,object>），source：校验的数据源（Dictionary<string,object>）", "返回：校验结果（bool）")]
        [APIAttribute]
        public bool CompareRecipePara(Dictionary<string, object> des, Dictionary<string, object> source)
        {
            // des drives the comparison: every key in des must exist in source and compare equal
            // through RecipeHelper.Compare, while extra keys in source are ignored. des {A: 1}
            // against source {A: 1, B: 2} is true; des {A: 1, B: 2} against source {A: 1} is
            // false. An empty des returns false rather than true.
            if (!_server.IsRunning)
            {
                return false;
            }

            if (des == null || source == null)
            {
                return false;
            }

            if (!des.Any())
            {
                return false;
            }

            foreach (var c in des)
            {
                if (!source.ContainsKey(c.Key))
                {
                    return false;
                }

                if (!RecipeHelper.Compare(c.Value, source[c.Key]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 配方参数结构转换为常用的词典结构
        /// </summary>
        /// <param name="paras">需转换的对象</param>
        /// <returns>字典</returns>
        [ScriptAttribute(VisibleLevel.Operator, "配方参数结构转换为常用的词典结构", "paras:需转换的对象（Dictionary<string,ParaValue>）", "返回：字典（Dictionary<string,object>）")]
        [APIAttribute]
        public Dictionary<string, object> ParamsConverter(Dictionary<string, ParaValue> paras)
        {
            // While the server is stopped this returns an empty map even for non-empty input.
            // Otherwise each key keeps its ParaValue's Value, and a null ParaValue yields null,
            // which GetRecordValues later writes as "0". A null paras throws from the loop, and
            // DeviceLoadRecipe's catch reports it.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (!_server.IsRunning)
            {
                return dic;
            }

            foreach (var para in paras)
            {
                dic[para.Key] = para.Value?.Value;
            }

            return dic;
        }

        /// <summary>
        /// 对比2个配方的Record值
        /// </summary>
        /// <param name="src">需转换的对象</param>
        /// <param name="des">目标对象</param>
        /// <returns>字典</returns>
        [ScriptAttribute(VisibleLevel.Operator, "对比2个配方的Record值", "source：需转换的对象（object[]），des：目标对象（object[]）", "返回：对比结果（bool）")]
        [APIAttribute]
        public bool RecipeRecordValueCompare(object[] src, object[] des)
        {
            if (!_server.IsRunning)
            {
                return false;
            }

            // Compares the two arrays through the same RecipeHelper.Compare that CompareRecipePara
            // uses per value.
            return RecipeHelper.Compare(src, des);
        }

        /// <summary>
        /// 获取生产任务缓存
        /// </summary>
        /// <returns>生产任务缓存集合</returns>
        [APIAttribute("获取生产任务缓存", "生产任务缓存集合（Dictionary<string, CollectionCache<Dispatch>>）")]
        public Dictionary<string, CollectionCache<TaskItem>> GetCache()
        {
            return new Dictionary<string, CollectionCache<TaskItem>>();
        }

        #region 内部方法

        /// <summary>
        /// Returns false without logging while the server is stopped; otherwise it asks
        /// DeviceHelper and logs unknown codes together with methodName, which is used only in that
        /// log line.
        /// </summary>
        private bool CheckEquipmentExist(string equipmentCode, string methodName)
        {
            if (!_server.IsRunning)
            {
                return false;
            }

            bool isExist = DeviceHelper.CheckEquipmentExist(equipmentCode);
            if (!isExist)
            {
                Logger.Info("工程无该设备：" + equipmentCode + "，方法名：" + methodName);
            }

            return isExist;
        }

        /// <summary>
        /// 获取Ticket
        /// </summary>
        /// <returns></returns>
        [APIAttribute("获取登陆的Ticket", "")]
        public string GetTicket()
        {
            if (!_server.IsRunning)
            {
                return null;
            }

            // The ticket comes from the shared TokenManager instance obtained through BaseService,
            // not from any state of this class.
            return BaseService<TokenManager>.GetInstance().GetTicket();
        }

        /// <summary>
        /// 对象序列化
        /// </summary>
        /// <param name="obj">需转换的对象</param>
        /// <returns>json字符串</returns>
        [ScriptAttribute(VisibleLevel.Operator, "序列化对象", "obj：需转换的对象（object））", "返回：Json字符串（string）")]
        [APIAttribute]
        public string JsonConvert(object obj)
        {
            // Null gives an empty string, and there is no running check, so scripts can serialize
            // while the server is stopped.
            if (obj == null)
            {
                return string.Empty;
            }

            return JsonHelper.JsonSerialize(obj);
        }

        /// <summary>
        /// 获取设备缓存列表
        /// </summary>
        /// <returns>缓存列表</returns>
        [APIAttribute("获取设备缓存任务", "设备编码(string)")]
        public List<TaskItem> GetEquipCacheList(string equipmentCode)
        {
            // The null-conditional chain returns null when the server or scheduler is missing;
            // there is no running check.
            return _server?.TaskScheduler?.GetEquipCacheList(equipmentCode);
        }

        /// <summary>
        /// 获取设备缓存列表
        /// </summary>
        /// <returns>缓存列表</returns>
        [APIAttribute("获取设备缓存任务", "")]
        public List<TaskItem> GetAllCache()
        {
            // Returns the cached tasks of all equipment as one list from the scheduler, or null
            // when the scheduler is missing.
            return _server?.TaskScheduler?.GetEquipAllCache();
        }

        /// <summary>
        /// Clears every cached task of one equipment through ClearEquipCacheList; returns false
        /// while the server is stopped.
        /// </summary>
        [ScriptAttribute(VisibleLevel.Operator, "清除设备缓存任务", "设备编码(string)", "返回：执行结果（bool）")]
        [APIAttribute]
        public bool ClearEquipAllCache(string equipmentCode)
        {
            if (!_server.IsRunning)
            {
                return false;
            }

            if (_server == null || _server.TaskScheduler == null)
            {
                return false;
            }

            return _server.TaskScheduler.ClearEquipCacheList(equipmentCode);
        }

        /// <summary>
        /// Removes only the cache entries for this equipment and lot; returns false while the
        /// server is stopped.
        /// </summary>
        [ScriptAttribute(VisibleLevel.Operator, "清除设备指定批次缓存任务", "设备编码(string),lot（string）", "返回：执行结果（bool）")]
        [APIAttribute]
        public bool ClearEquipCache(string equipmentCode, string lot)
        {
            if (!_server.IsRunning)
            {
                return false;
            }

            if (_server == null || _server.TaskScheduler == null)
            {
                return false;
            }

            return _server.TaskScheduler.ClearEquipCache(equipmentCode, lot);
        }

        /// <summary>
        /// Clears the entire scheduler cache through ClearAll; no lot is involved, whatever the
        /// attribute text says.
        /// </summary>
        [ScriptAttribute(VisibleLevel.Operator, "根据Lot号删除缓存任务", "", "返回：执行结果（bool）")]
        [APIAttribute]
        public bool ClearAllCache()
        {
            if (!_server.IsRunning)
            {
                return false;
            }

            if (_server == null || _server.TaskScheduler == null)
            {
                return false;
            }
            return _server.TaskScheduler.ClearAll();
        }

        /// <summary>
        /// Takes only a lot code, with no equipment code, and hands it to the scheduler's
        /// ClearByLotCode.
        /// </summary>
        [ScriptAttribute(VisibleLevel.Operator, "根据Lot号删除缓存任务", "lotCode：批次号（string））", "返回：执行结果（bool）")]
        [APIAttribute]
        public bool ClearByLotCode(string lotCode)
        {
            if (!_server.IsRunning)
            {
                return false;
            }

            if (_server == null || _server.TaskScheduler == null)
            {
                return false;
            }
            return _server.TaskScheduler.ClearByLotCode(lotCode);
        }
        #endregion

        #region SECS扩展

        /// <summary>
        /// Builds an S2F41 host command with RCMD START and no parameters and returns its encoded
        /// bytes. Nothing is sent here, so the caller must deliver the message to the equipment;
        /// there is no running check.
        /// </summary>
        [ScriptAttribute(VisibleLevel.Operator, "SECS设备开机", "", "返回：格式（byte[] ）")]
        [APIAttribute]
        public byte[] StartSecsDevice()
        {
            BaseSxFx secsFormat = new S2F41()
            {
                RCMD = "START"
            };
            var data = secsFormat.Encoding();
            return data.ToArray();
        }

        /// <summary>
        /// Same as StartSecsDevice, with RCMD STOP.
        /// </summary>
        [ScriptAttribute(VisibleLevel.Operator, "SECS设备停机", "", "返回：格式（byte[] ）")]
        [APIAttribute]
        public byte[] StopSecsDevice()
        {
            BaseSxFx secsFormat = new S2F41()
            {
                RCMD = "STOP"
            };
            var data = secsFormat.Encoding();
            return data.ToArray();
        }

        /// <summary>
        /// Builds an S2F41 LOTINFO command whose parameter list holds LOTID then PPID, in that
        /// order, each as a CPNAME/CPVAL pair, and returns the encoded bytes for the caller to
        /// send.
        /// </summary>
        [ScriptAttribute(VisibleLevel.Operator, "获取LOTID信息", "lotid（string）,ppid（string）", "返回：格式（byte[] ）")]
        [APIAttribute]
        public byte[] SecsDownloadLot(string lotid,string ppid)
        {
            var lotidPara = new Parameter()
            {
                CPNAME = "LOTID",
                CPVAL = lotid
            };
            var ppidPara = new Parameter() 
            {
                CPNAME = "PPID",
                CPVAL = ppid
            };
            var lst = new List<Parameter>();
            lst.Add(lotidPara);
            lst.Add(ppidPara);
            BaseSxFx secsFormat = new S2F41()
            {
                RCMD = "LOTINFO",
                Parameters = lst
            };
            var data = secsFormat.Encoding();
            return data.ToArray();
        }

        /// <summary>
        /// 下发文件，设备返回一个ACK，需要构建一个S7F4
        /// </summary>
        /// <param name="ppid">配方编号</param>
        /// <param name="filePath">
        /// 文件路径
        /// </param>
        /// <returns></returns>
        [ScriptAttribute(VisibleLevel.Operator, "SECS设备下发配方文件", "deviceFullName：设备全路径（string）,filePath：文件路径（string）", "返回：格式（byte[] ）")]
        [APIAttribute]
        public byte[] SecsDownloadFile(string ppid,string filePath)
        {
            // Reads the whole file as text and puts it in the PPIBODY of an S7F3 together with
            // ppid, returning the encoded bytes. File errors such as a missing path are not caught
            // and reach the caller, and the first argument is the PPID whatever the attribute text
            // says.
            var lines = System.IO.File.ReadAllText(filePath);
            BaseSxFx s7f3 = new S7F3()
            {
                PPID = ppid,
                PPIBODY = lines,
            };
            var data = s7f3.Encoding();
            return data.ToArray();
        }

        #endregion

        [APIAttribute]
        public List<string> GetTableNames()
        {
            // Lists the table names from TableNameHelper; QueryEap recognizes only TaskDispatch,
            // RecipeModel and TaskDispatch_Record.
            return TableNameHelper.GetTableNames();
        }

        /// <summary>
        /// Opens a fresh SQLite client from _dbConfig on each call and disposes it when the using
        /// block ends. Only three table names are recognized, and any other returns null. startTime
        /// and endTime apply only to TaskDispatch_Record, where DispatchTime must lie strictly
        /// between them, so a record dispatched exactly at startTime is excluded; maxCount limits
        /// the rows and desc sets the Id order.
        /// </summary>
        [APIAttribute]
        public List<Object> QueryEap(string tableName, DateTime startTime, DateTime endTime, string filter = "", int maxCount = 2000, bool desc = false)
        {
            DBHelper dBHelper = new DBHelper(DbType.Sqlite, _dbConfig);
            // The DBHelper's client is cast to the project's ORM client type to reach its
            // SqlSugarClient.
            using (var db = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {

                switch (tableName)
                {
                    case "TaskDispatch":
                        // The first ToList materializes typed rows, and the second turns them into
                        // a List<object> for the API.
                        return db.Queryable<TaskItem>().Take(maxCount).OrderBy(sc => sc.Id, desc ? OrderByType.Desc : OrderByType.Asc).ToList().ToList<Object>();
                    // nameof yields the plain class name RecipeModel, which is the string callers
                    // must pass.
                    case nameof(Recipe.Models.RecipeModel):
                        return db.Queryable<Recipe.Models.RecipeModel>().Take(maxCount).OrderBy(sc => sc.Id, desc ? OrderByType.Desc : OrderByType.Asc).ToList().ToList<Object>();
                    case "TaskDispatch_Record":
                        return db.Queryable<TaskItem_Record>().Where(o => o.DispatchTime.HasValue && o.DispatchTime.Value > startTime && o.DispatchTime.Value < endTime)
                        .Take(maxCount)
                        .OrderBy(sc => sc.Id, desc ? OrderByType.Desc : OrderByType.Asc).ToList().ToList<Object>();
                }
                return null;
            }
        }

        /// <summary>
        /// Updates the TaskItem row through SqlSugar and returns true when at least one row
        /// changed, false when none matched. Each call opens and disposes its own SQLite client.
        /// </summary>
        [APIAttribute]
        public bool UpdateTaskDispatch(TaskItem item)
        {
            DBHelper dBHelper = new DBHelper(DbType.Sqlite, _dbConfig);
            using (var db = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                return db.Updateable<TaskItem>(item).ExecuteCommand() > 0;
            }
        }

        /// <summary>
        /// Same update rule, applied to a TaskItem_Record row.
        /// </summary>
        [APIAttribute]
        public bool UpdateTaskDispatchRecord(TaskItem_Record item)
        {
            DBHelper dBHelper = new DBHelper(DbType.Sqlite, _dbConfig);
            using (var db = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                return db.Updateable<TaskItem_Record>(item).ExecuteCommand() > 0;
            }
        }

        /// <summary>
        /// Same update rule, applied to a RecipeModel row.
        /// </summary>
        [APIAttribute]
        public bool UpdateRecipeModel(Recipe.Models.RecipeModel item)
        {
            DBHelper dBHelper = new DBHelper(DbType.Sqlite, _dbConfig);
            using (var db = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                return db.Updateable<Recipe.Models.RecipeModel>(item).ExecuteCommand() > 0;
            }
        }

        /// <summary>
        /// Deletes the matching TaskItem row and returns true when a row was removed.
        /// </summary>
        [APIAttribute]
        public bool DeleteTaskDispatch(TaskItem item)
        {
            DBHelper dBHelper = new DBHelper(DbType.Sqlite, _dbConfig);
            using (var db = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                return db.Deleteable<TaskItem>(item).ExecuteCommand() > 0;
            }
        }

        /// <summary>
        /// Same delete rule, applied to a TaskItem_Record row.
        /// </summary>
        [APIAttribute]
        public bool DeleteTaskDispatchRecord(TaskItem_Record item)
        {
            DBHelper dBHelper = new DBHelper(DbType.Sqlite, _dbConfig);
            using (var db = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                return db.Deleteable<TaskItem_Record>(item).ExecuteCommand() > 0;
            }
        }

        /// <summary>
        /// Same delete rule, applied to a RecipeModel row.
        /// </summary>
        [APIAttribute]
        public bool DeleteRecipeModel(Recipe.Models.RecipeModel item)
        {
            DBHelper dBHelper = new DBHelper(DbType.Sqlite, _dbConfig);
            using (var db = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                return db.Deleteable<Recipe.Models.RecipeModel>(item).ExecuteCommand() > 0;
            }
        }

        /// <summary>
        /// Deletes all given items in one command and returns true when at least one row was
        /// removed. Deleting three items of which only one exists still returns true.
        /// </summary>
        [APIAttribute]
        public bool DeleteTaskDispatchs(List<TaskItem> items)
        {
            DBHelper dBHelper = new DBHelper(DbType.Sqlite, _dbConfig);
            using (var db = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                return db.Deleteable<TaskItem>(items).ExecuteCommand() > 0;
            }
        }

        /// <summary>
        /// Batch delete of TaskItem_Record rows, with the same at-least-one-row rule.
        /// </summary>
        [APIAttribute]
        public bool DeleteTaskDispatchRecords(List<TaskItem_Record> items)
        {
            DBHelper dBHelper = new DBHelper(DbType.Sqlite, _dbConfig);
            using (var db = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                return db.Deleteable<TaskItem_Record>(items).ExecuteCommand() > 0;
            }
        }

        /// <summary>
        /// Batch delete of RecipeModel rows, with the same at-least-one-row rule.
        /// </summary>
        [APIAttribute]
        public bool DeleteRecipeModels(List<Recipe.Models.RecipeModel> items)
        {
            DBHelper dBHelper = new DBHelper(DbType.Sqlite, _dbConfig);
            using (var db = (dBHelper.Client as MellariaOrmClient).SqlSugarClient)
            {
                return db.Deleteable<Recipe.Models.RecipeModel>(items).ExecuteCommand() > 0;
            }
        }
    }
}
