namespace ZALVIRIO.SCADA.DataCheck.Rules.RuleItems
{
    /// <summary>
    /// 计算单位
    /// </summary>
    public enum ROCUnitType
    {
        /// <summary>
        /// Time base for the rate of change.
        /// </summary>
        Second = 1,
        Minute = 2,
        Hour = 4
    }
}
