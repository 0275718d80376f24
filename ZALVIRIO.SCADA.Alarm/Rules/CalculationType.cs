namespace ZALVIRIO.SCADA.Alarm.Rules
{
    /// <summary>
    /// The members shared with the data check keep its numbers; the others never trigger.
    /// </summary>
    public enum CalculationType
    {
        None = 0,
        Equal = 1,
        Morethan = 2,
        Lessthan = 4,
        Between = 8,
        Invalid = 16,
        /// <summary>
        /// Kept for files that hold it; no editor offers it and it never triggers.
        /// </summary>
        越下下限 = 32
    }
}
