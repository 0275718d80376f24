namespace ZALVIRIO.SCADA.DataCheck.Rules.RuleItems
{
    /// <summary>
    /// Percent means the change is measured relative to the value, and Absolute means it is
    /// measured in raw units.
    /// </summary>
    public enum RateOfChangeType
    {
        /// <summary>
        /// 百分比
        /// </summary>
        Percent = 1,
        /// <summary>
        /// 绝对值
        /// </summary>
        Absolute = 2
    }
}
