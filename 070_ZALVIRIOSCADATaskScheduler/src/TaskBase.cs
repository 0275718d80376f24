/*
 * Defines the abstract base for scheduled tasks, with the equipment, lot, product, priority and
 * dispatch status fields that SqlSugar maps to table columns. TaskType and TaskTime are marked
 * IsIgnore, so they live only in memory and are never read from or written to the table. Each
 * subclass must supply Excute.
 */
using ZALVIRIO.SCADA.SqlSugar;
using System;

namespace ZALVIRIO.SCADA.TaskScheduler
{
    public abstract class TaskBase: ITaskItem
    {
        /// <summary>
        /// 设备编码
        /// </summary>
        [SqlSugar.SugarColumn(Length = 50)]
        public string EquipmentCode { get; set; }

        /// <summary>
        /// 批次号
        /// </summary>
        [SqlSugar.SugarColumn(Length = 50)]
        public string LotCode { get; set; }

        /// <summary>
        /// 产品类型
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true, Length = 50)]
        public string ProductCode { get; set; }

        /// <summary>
        /// 优先级策略
        /// 只有与工单相关才有该参数
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public double? Priority { get; set; }


        /// <summary>
        /// 计划状态-已派发-待派发-已完成
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true)]
        public int? DispatchStatus { get; set; }

        /// <summary>
        /// 任务类型
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true, IsIgnore = true)]
        public int TaskType { get; set; }

        /// <summary>
        /// Like TaskType, TaskTime is ignored by the ORM, so after a database load it is always
        /// null.
        /// </summary>
        [SqlSugar.SugarColumn(IsNullable = true, IsIgnore = true)]
        public DateTime? TaskTime { get; set; }

        /// <summary>
        /// Subclasses provide the task's action. TaskItem overrides it with an empty body.
        /// </summary>
        public abstract void Excute();
    }
}
