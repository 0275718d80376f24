namespace ZALVIRIO.SCADA.DataCheck.Rules.RuleItems
{
    /// <summary>
    /// 变化趋势
    /// </summary>
    public enum RateOneWayType
    {
        /// <summary>
        /// Direction in which a one-way rate rule applies.
        /// </summary>
        Increase = 1,
        Decrease = 2
    }
}
