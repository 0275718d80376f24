namespace ZALVIRIO.SCADA.TaskScheduler
{
    /// <summary>
    /// 工单状态
    /// </summary>
    public enum TaskStatus
    {
        /// <summary>
        /// 代调度
        /// </summary>
        ToBeDispatched = 10,
        /// <summary>
        /// 工作分配    任务调度模块开始作业分配
        /// </summary>
        WorkAssigned = 20,
        /// <summary>
        /// 生产中  工单推送成功并且操作员扫码确认开始   
        /// </summary>
        InProduction = 30,
        /// <summary>
        /// 生产完成
        /// </summary>
        ProductionCompleted = 40,
      
        /// <summary>
        /// 已流转 点胶已经流转（点胶）冗余状态
        /// </summary>
        TrackIn = 50
    }
    /// <summary>
    /// 工单类型 
    ///0：点胶（贴附）等辅助类型任务 1:生产类任务（如钻孔等）
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// 点胶（贴胶纸、贴印度纸）任务
        /// </summary>
        Dispensing = 0,
        /// <summary>
        /// 生产任务
        /// </summary>
        Productive = 1
    }

    public enum RecipeType
    {
        No = 5,
        Address = 10,
        Parameter = 15
    }
}
