namespace ZALVIRIO.SCADA.UICore.Command
{
    /// <summary>
    /// 模块指令标记接口：模块程序集中实现它的类型须提供静态无参 GetInstance，由 UICmdContainer 加载
    /// </summary>
    public interface IDevCmd
    {
    }
}
