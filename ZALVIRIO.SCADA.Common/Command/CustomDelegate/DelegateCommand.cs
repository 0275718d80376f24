namespace ZALVIRIO.SCADA.Common.Command.CustomDelegate
{
    /// <summary>
    /// 命令执行委托
    /// </summary>
    public delegate object DelegateCommand(params object[] parameters);
}
