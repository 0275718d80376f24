/*
 * Maps one row of the TaskDispatch table. It adds quantities, panel size, process, order, timing
 * and recipe fields to the base task. Two lists are kept twice: PnlList beside the JSON column
 * PnlCodes, and the recipe objects beside the JSON column Paras. The in-memory forms are ignored
 * by the ORM, and the static Convert methods move data between the two forms. GetTaskDic splits
 * one task into per-equipment shallow copies, each carrying its own recipe. Clone is a memberwise
 * copy, and DeepClone passes that copy to a helper.
 */
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.SqlSugar;
using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.TaskScheduler
{ 
    /// <summary>
    /// 任务项
    /// </summary>
    [SugarTable("TaskDispatch")]
    public class TaskItem : TaskBase, ICloneable
    {
        /// <summary>
        /// 唯一的id
        /// </summary>
        [SqlSugar.SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }


        /// <summary>
        /// 设定数量
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public double? SetQty { get; set; }

        /// <summary>
        /// 拼板数量/mrl量
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public double? PnlQty { get; set; }

        /// <summary>
        /// 单元数量
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public double? UnitQty { get; set; }

        /// <summary>
        /// 拼板长度,单位MM
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public double? PnlHeight { get; set; }

        /// <summary>
        /// 拼板宽度,单位MM
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public double? PnlWidth { get; set; }


        /// <summary>
        /// 存放库位
        /// </summary>
        [SqlSugar.SugarColumn(IsIgnore = true, IsNullable = true, Length = 50)]
        public string StorageLocationCode { get; set; }

        /// <summary>
        /// 流转载具
        /// </summary>
        [SqlSugar.SugarColumn(IsIgnore = true, IsNullable = true, Length = 50)]
        public string TurnoverToolCode { get; set; }

        /// <summary>
        /// 产品面积
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public double? Area { get; set; }

        /// <summary>
        /// 工艺code
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true, Length = 50)]
        public string Process { get; set; }

        /// <summary>
        /// 工艺段code
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true, Length = 50)]
        public string ProcessSegmentCode { get; set; }
        /// <summary>
        /// 工单
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true, Length = 50)]
        public string WorkOrder { get; set; }

        /// <summary>
        /// 到达上料待机点的时间,用于暂存库进行上料优先级排序
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public DateTime? OutboundTime { get; set; }

        /// <summary>
        /// 被任意设备下发的时间
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public DateTime? DispatchTime { get; set; }

        /// <summary>
        /// 计划生产时间
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public DateTime? PlanEndDate { get; set; }


        /// <summary>
        /// 设备不同type需要的配方信息
        /// </summary>
        [SqlSugar.SugarColumn(IsIgnore = true)]
        public IList<RecipeInfo> RecipeInfo { get; set; }

        /// <summary>
        /// 某台设备需要的配方信息
        /// </summary>
        [SqlSugar.SugarColumn(IsIgnore = true)]
        public RecipeInfo EquipRecipeInfo { get; set; }

        /// <summary>
        /// 配方编码
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true, Length = 50)]
        public string RecipeNo { get; set; }

        /// <summary>
        /// 配方名称
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true, Length = 50)]
        public string RecipeName { get; set; }


        /// <summary>
        /// 文件路径
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true, Length = 255)]
        public string FilePath { get; set; }

        /// <summary>
        /// 参数定义
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true, Length = 255)]
        public string Paras { get; set; }

        /// <summary>
        /// PnlList is not persisted. TaskDataCache fills it from PnlCodes through ConvertPnlStr,
        /// and ConvertPnlist produces the string for the opposite direction.
        /// </summary>
        [SqlSugar.SugarColumn(IsIgnore = true)]
        public List<string> PnlList { get; set; }

        /// <summary>
        /// This column holds the panel codes as a JSON array, in at most 250 characters.
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true, Length = 250)]
        public string PnlCodes { get; set; }

        [SqlSugar.SugarColumn(IsNullable = true, Length = 50)]
        public double PnlThickness { get; set; }


        #region 配方方法 3.13

        /// <summary>
        /// The result carries this task's equipment code and recipe name, and LotCode is left null.
        /// When the Paras string is empty, Paras becomes null and replaces the empty dictionary set
        /// by the RecipeInfo constructor.
        /// </summary>
        public RecipeInfo ConvertRecipe()
        {
            return new RecipeInfo()
            {
                EquipmentCode = EquipmentCode,
                RecipeName = RecipeName,
                Paras = ConvertRecipePara(Paras)
            };
        }

        /// <summary>
        /// Null or empty input returns null. Otherwise the JSON object is parsed into parameter
        /// name to ParaValue. No exception is caught here, unlike ConvertPnlStr.
        /// </summary>
        public static Dictionary<string, ParaValue> ConvertRecipePara(string paras)
        {
            if (string.IsNullOrEmpty(paras))
            {
                return null;
            }
            Dictionary<string, ParaValue> p = JsonHelper.JsonDeserialize<Dictionary<string, ParaValue>>(paras);

            return p;
        }

        /// <summary>
        /// This is the inverse of ConvertRecipePara. A null dictionary gives a null string rather
        /// than JSON.
        /// </summary>
        public static string ConvertParas(Dictionary<string, ParaValue> paras)
        {
            if (paras == null)
            {
                return null;
            }

            string p = JsonHelper.TransferObjectJsonSerialize(paras, true);

            return p;
        }

        /// <summary>
        /// This is the inverse of ConvertPnlStr. A null list gives null, so PnlCodes stays empty
        /// instead of holding "null" text.
        /// </summary>
        public static string ConvertPnlist(List<string> pnlList)
        {
            if (pnlList == null)
            {
                return null;
            }

            string p = JsonHelper.TransferObjectJsonSerialize(pnlList, true);

            return p;
        }

        /// <summary>
        /// Null or empty input yields an empty list. If parsing throws, a warning is logged and the
        /// empty list created first is returned, because the failed call never assigns.
        /// </summary>
        public static List<string> ConvertPnlStr(string pnlCodes)
        {
            List<string> list = new List<string>();
            try
            {
                if (string.IsNullOrEmpty(pnlCodes))
                {
                    return list;
                }

                list = JsonHelper.JsonDeserialize<List<string>>(pnlCodes);
            }
            catch (Exception ex)

            {
                Logger.Warn("ConvertPnlStr Error"+ ex.Message);
            }
           

            return list;
        }

        /// <summary>
        ///  不同设备不同的TYPE下发的配方不一样.
        /// </summary>
        /// <param name="taskitem"></param>
        /// <returns></returns>
        public Dictionary<string, TaskItem> GetTaskDic(TaskItem taskitem)
        {
            // Entries are keyed by equipment code, so a later recipe for the same equipment
            // overwrites an earlier one. For example, recipes A for EQ1, B for EQ2 and C for EQ1
            // give EQ1 holding C's copy and EQ2 holding B's copy.
            Dictionary<string, TaskItem> dic = new Dictionary<string, TaskItem>();

            // With no recipe list, the task itself is stored under its own code, not a copy of it.
            if (taskitem.RecipeInfo == null)
            {
                dic[taskitem.EquipmentCode] = taskitem;
                return dic;
            }
            foreach (var i in taskitem.RecipeInfo)
            {
                // The copy shares reference members such as PnlList and the RecipeInfo list with
                // the original. Changing those lists affects every copy, while assigning a plain
                // property does not.
                TaskItem t = taskitem.ShallowCopy();

                t.EquipRecipeInfo = i;

                t.RecipeName = i.RecipeName;
                t.EquipmentCode = i.EquipmentCode;

                // The copy's Paras JSON is replaced only when the recipe has a parameter
                // dictionary. Otherwise it keeps the original task's string.
                if (i?.Paras != null)
                {
                    t.Paras = ConvertParas(i?.Paras);
                }
               
                dic[t.EquipmentCode] = t;
            }
            return dic;
        }

        #endregion 配方方法

        /// <summary>
        /// ShallowCopy is a typed wrapper over Clone, so it has the same sharing of reference
        /// members.
        /// </summary>
        public TaskItem ShallowCopy()
        {
            TaskItem item = Clone() as TaskItem;

            return item;
        }

        /// <summary>
        /// The body is empty, so running a TaskItem does no work of its own.
        /// </summary>
        public override void Excute()
        {
        }

        public object Clone()
        {
            // Value members are copied, and lists and other objects stay shared with the source.
            return MemberwiseClone();
        }

        public object DeepClone()
        {
            // DeepClone starts from the memberwise copy and hands it to ClassClone.DeepClone.
            return Helper.ClassClone.DeepClone(Clone());
        }
    }

    /// <summary>
    /// Holds one equipment's recipe, and GetTaskDic assigns it to that equipment's task copy.
    /// </summary>
    public class RecipeInfo
    {
        public RecipeInfo()
        {
            // Paras starts as an empty dictionary, so a new instance is never null here.
            // ConvertRecipe can still overwrite it with null.
            Paras = new Dictionary<string, ParaValue>();
        }

        public string EquipmentCode { get; set; }
        public string LotCode { get; set; }
        public string RecipeName { get; set; }

        public Dictionary<string, ParaValue> Paras { get; set; }
    }

    /// <summary>
    /// Holds one recipe parameter, serialized as a dictionary value inside the Paras JSON. The
    /// value is kept as text, with optional numeric limits.
    /// </summary>
    public class ParaValue
    {
        /// <summary>
        /// 配方类型
        /// </summary>
        public RecipeType RecipeType { get; set; }

        /// <summary>
        /// 参数值
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// 上限值
        /// </summary>
        public double? UpperLimit { get; set; }

        /// <summary>
        /// 下限值
        /// </summary>
        public double? LowerLimit { get; set; }
    }
}
