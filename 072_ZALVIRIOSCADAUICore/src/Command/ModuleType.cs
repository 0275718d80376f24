namespace ZALVIRIO.SCADA.UICore.Command
{
    /// <summary>
    /// Values start at 1 and key the registered UI commands.
    /// </summary>
    public enum ModuleType
    {
        IO = 1,
        Tag= 2,
    }
}
