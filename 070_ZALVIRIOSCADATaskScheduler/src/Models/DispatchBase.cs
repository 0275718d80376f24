using System;
using ZALVIRIO.SCADA.SqlSugar;

namespace ZALVIRIO.SCADA.TaskScheduler.Models
{
    /// <summary>
    /// 任务调度模型 基类
    /// </summary>
    public class DispatchBase
    {
        /// <summary>
        /// The database assigns Id, so any value set before an insert is not kept.
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }
        /// <summary>
        /// 生产工单号
        /// </summary>
        [SugarColumn(IsNullable = true, Length = 50)]
        public string WorkOrder { get; set; }
        /// <summary>
        /// 产品料号
        /// </summary>
        [SugarColumn(IsNullable = true, Length =50)]
        public string ProductCode { get; set; }
        /// <summary>
        /// 产品名称
        /// </summary>
        [SugarColumn(IsNullable = true, Length = 50)]
        public string Name { get; set; }
        /// <summary>
        /// 生产批号
        /// </summary>
        [SugarColumn(IsNullable = true, Length = 50)]
        public string LotCode { get; set; }
        /// <summary>
        /// 计划生产数量（生产阅读数量）
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public double? SetQty { get; set; }
        /// <summary>
        /// Pnl 数量
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public double? PnlQty { get; set; }
        /// <summary>
        /// 单元数量
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public double? UnitQty { get; set; }
        /// <summary>
        /// 库位编码
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string StorageLocationCode { get; set; }
        /// <summary>
        /// 物料周转编码
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string TurnoverToolCode { get; set; }
        /// <summary>
        /// 面积
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public double? Area { get; set; }
        /// <summary>
        /// 工艺
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string Process { get; set; }
        /// <summary>
        /// 工艺段编码
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public string ProcessSegmentCode { get; set; }
        /// <summary>
        /// 设备编码 工作站编码 多个使用分号隔开
        /// </summary>
        [SugarColumn(Length = 50)]
        public string EquipmentCode { get; set; }
        /// <summary>
        /// 优先级 0-100
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public double? Priority { get; set; }

        /// <summary>
        /// 任务状态 10:待调度 20:已分配 30生产中 40生产完成
        /// </summary>
        [SugarColumn(IsNullable =true)]
        public int? Status { get; set; }

        /// <summary>
        /// 任务类型 0：点胶（贴附）任务 1:生产类任务（钻孔等）
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public int? TaskType { get; set; }
        /// <summary>
        /// 出库时间/投料时间
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public DateTime? OutboundTime { get; set; }
        /// <summary>
        /// 生产开始时间/工作分配时间
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public DateTime? DispatchTime { get; set; }
        /// <summary>
        /// 计划完成时间
        /// </summary>
        [SugarColumn(IsNullable = true)]
        public DateTime? PlanEndDate { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        [SugarColumn(IsNullable = true, Length = 255)]
        public string Description { get; set; }
    }
}
