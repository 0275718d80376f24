namespace ZALVIRIO.SCADA.Common.Command
{
    /// <summary>
    /// 界面命令
    /// </summary>
    public interface ICommand
    {
    }
}
