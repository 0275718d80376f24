namespace ZALVIRIO.SCADA.EAP
{
    /// <summary>
    /// 工单任务信息
    /// </summary>
    public class TaskInfo
    {
        /// <summary>
        /// 设备编号
        /// </summary>
        public string EquipmentCode { get; set; }

        /// <summary>
        /// 工单编号
        /// </summary>
        public string LotCode { get; set; }
    }
}
