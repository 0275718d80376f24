namespace ZALVIRIO.SCADA.Runner.Controls
{
    /// <summary>
    /// 运行程序窗口基类
    /// </summary>
    public class Window : System.Windows.Window
    {
    }
}
