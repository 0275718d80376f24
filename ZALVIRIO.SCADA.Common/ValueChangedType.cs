namespace ZALVIRIO.SCADA.Common
{
    /// <summary>
    /// 变量值变化的来源
    /// </summary>
    public enum ValueChangedType
    {
        /// <summary>
        /// 运行中的值更新
        /// </summary>
        Update,
        INSERT,
        Configuration,
        WriteValue,
        AddOrRemove
    }
}
