namespace ZALVIRIO.SCADA.TaskScheduler
{
    public interface ITaskItem
    {
        /// <summary>
        /// 工单批次号
        /// </summary>
        string LotCode { get; set; }
        /// <summary>
        /// 工单状态
        /// </summary>
        int? DispatchStatus { get; set; }
        /// <summary>
        /// 工单产生时间
        /// </summary>
        System.DateTime? TaskTime { get; set; }
        /// <summary>
        /// 执行
        /// </summary>
        void Excute();
    }
}
