namespace ZALVIRIO.SCADA.Common.Command
{
    /// <summary>
    /// 模块命令对象：其公开方法供脚本和接口调用
    /// </summary>
    public interface IBaseCommand
    {
    }
}
