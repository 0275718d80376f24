/*
 * Supplies tasks to the TaskScheduler by querying MES: each override posts a dispatch, lot or
 * track-in request through ApiHelper and takes the resulting EapTask. The GetEntity overloads
 * return a single task and put an empty TaskItem in its place when MES gives none. The collection
 * methods pass the task to SeparateReceipetoTasks, which splits a task with several recipe entries
 * into one task per entry.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.EAP.Helper;
using ZALVIRIO.SCADA.EAP.Mes;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Resource.MesResource;
using ZALVIRIO.SCADA.TaskScheduler;

namespace ZALVIRIO.SCADA.EAP.Task
{
    public class EapTaskManager : TaskScheduler.TaskManager
    {
        private MesUrlResource _mesUrlResource;

        public EapTaskManager(DbConfig dbConfig, MesUrlResource urlResource) : base(dbConfig)
        {
            _mesUrlResource = urlResource;
        }


        public override TaskItem GetEntity(string equipmentCode)
        {
            // Uses only the first dispatched task; an empty TaskItem stands in when MES returns
            // none.
            EapTask eapTaskResult = GetMesTask(equipmentCode).FirstOrDefault();
            if (eapTaskResult == null)
            {
                return new TaskItem();
            }
            return eapTaskResult;
        }

        public override TaskItem GetEntity(string equipmentCode, string lotcode)
        {
            EapTask eapTaskResult = GetMesTaskLotcode(equipmentCode, lotcode);
            if (eapTaskResult == null)
            {
                return new TaskItem();
            }
            return eapTaskResult;
        }

        public override List<TaskItem> GetEntityCollection(string equipmentCode, string lotcode)
        {

            // Returns null when the lot lookup fails, because SeparateReceipetoTasks passes a null
            // task through as null.
            EapTask mesTask = GetMesTaskLotcode(equipmentCode, lotcode);
            return SeparateReceipetoTasks(mesTask);
        }

        public override List<TaskItem> GetEntityCollection(string equipmentCode)
        {
            // With no dispatched task, FirstOrDefault gives null and so does the result, not an
            // empty list.
            EapTask mesTask = GetMesTask(equipmentCode).FirstOrDefault();
            return SeparateReceipetoTasks(mesTask);


        }

        public override List<TaskItem> GetEntityBySn(string equipmentCode, string lotcode)
        {

            // Asks MES for the task of this serial through the track-in release call, then splits
            // it the same way.
            EapTask mesTask = TrackInReleaseTaskRecipe(equipmentCode, lotcode);
            return SeparateReceipetoTasks(mesTask);
        }

        /// <summary>
        /// 任务分解
        /// </summary>
        /// <param name="mesTask"></param>
        /// <returns></returns>
        public static List<TaskItem> SeparateReceipetoTasks(TaskItem mesTask)
        {
            if (mesTask == null)
            {
                return null;
            }
            var res = new List<TaskItem>();
            //无配方解析后是为空的
            if (mesTask.RecipeInfo == null || mesTask.RecipeInfo.Count == 0)
            {
                // The original task object itself is returned, not a copy.
                res.Add(mesTask);
                return res;
            }

            // Example: a task with recipe entries for equipment A and B becomes two tasks, one
            // carrying EquipmentCode A with A's recipe name and parameters, the other the same for
            // B.
            foreach (var item in mesTask.RecipeInfo)
            {
                // Each entry gets its own Clone, so the per-entry fields set below land on
                // separate objects.
                var taskItem = (TaskItem)mesTask.Clone();
                GetRecipeProperty(item, taskItem);
                res.Add(taskItem);
            }
            return res;
        }

        /// <summary>
        /// 设置带有计划设备的相关信息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="taskItem"></param>
        private static void GetRecipeProperty(RecipeInfo item, TaskItem taskItem)
        {
            // RecipeInfo is cleared and the single entry moves to EquipRecipeInfo, so passing the
            // result back to SeparateReceipetoTasks returns it unsplit.
            taskItem.EquipmentCode = item.EquipmentCode;
            //清空
            taskItem.RecipeInfo = null;
            taskItem.EquipRecipeInfo = item;
            taskItem.Paras = TaskItem.ConvertParas(item?.Paras);
            taskItem.RecipeName = item?.RecipeName;
            // Rebuilt from the task's own PnlList, which this method leaves unchanged.
            taskItem.PnlCodes = TaskItem.ConvertPnlist(taskItem?.PnlList);
        }




        #region 接口调用MES服务器

        private List<EapTask> GetMesTask(string equipmentCode)
        {
            // A null server URL skips the call and yields an empty list; a failed reply logs its
            // Message, if any, as a warning and also yields an empty list.
            if (_mesUrlResource.MesServerUrl != null)
            {
                PcbLotDispatchRequest pcbLotDispatchRequest = new PcbLotDispatchRequest(equipmentCode);
                var ret = ApiHelper.Post<MesResponse<List<EapTask>>>(_mesUrlResource.MesServerUrl, pcbLotDispatchRequest, 30000);
                if (ret != null && ret.Success)
                {
                    return ret.Result;
                }
                if (ret != null && !string.IsNullOrEmpty(ret.Message))
                {
                    Logger.Warn("GetMesTask 获取失败：" + ret.Message);
                }
            }
            return new List<EapTask>();
        }
        private EapTask GetMesTaskLotcode(string equipmentCode, string lotcode)
        {
            // Same pattern as GetMesTask but for one lot; it returns null instead of an empty list
            // when there is no URL or the reply fails.
            if (_mesUrlResource.MesServerUrl != null)
            {
                GetPcbLotDispatchLotCode pcbLotDispatchRequest = new GetPcbLotDispatchLotCode(equipmentCode, lotcode);
                var ret = ApiHelper.Post<MesResponse<EapTask>>(_mesUrlResource.MesServerUrl, pcbLotDispatchRequest, 30000);
                if (ret != null && ret.Success)
                {
                    return ret.Result;
                }
                if (ret != null && !string.IsNullOrEmpty(ret.Message))
                {
                    Logger.Warn("GetMesTaskLotcode 获取失败：" + ret.Message);
                }
            }
            return null;
        }

        private EapTask TrackInReleaseTaskRecipe(string equipmentCode, string sn)
        {
            // Follows the GetMesTaskLotcode pattern with the track-in release request, returning
            // null when there is no URL or the reply fails.
            if (_mesUrlResource.MesServerUrl != null)
            {
                var track = new TrackInReleaseTaskRecipe(equipmentCode, sn);
                var ret = ApiHelper.Post<MesResponse<EapTask>>(_mesUrlResource.MesServerUrl, track, 30000);
                if (ret != null && ret.Success)
                {
                    return ret.Result;
                }
                if (ret != null && !string.IsNullOrEmpty(ret.Message))
                {
                    Logger.Warn("TrackInReleaseTaskRecipe 获取失败：" + ret.Message);
                }
            }
            return null;
        }

        #endregion
    }


}
