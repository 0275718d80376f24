namespace ZALVIRIO.SCADA.RecipeConfig.ViewModel
{
    /// <summary>
    /// 操作类型枚举
    /// </summary>
    public enum OperateType
    {
        /// <summary>
        /// 增加
        /// </summary>
        Add,
        /// <summary>
        /// 删除
        /// </summary>
        Delete,
        /// <summary>
        /// 重命名
        /// </summary>
        Rename,
        /// <summary>
        /// 上移
        /// </summary>
        MoveUp,
        /// <summary>
        /// 下移
        /// </summary>
        MoveDown
    }
}
