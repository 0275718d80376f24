namespace ZALVIRIO.SCADA.Common.Interfaces
{
    /// <summary>
    /// 带时间的数据
    /// </summary>
    public interface ITimeData
    {
    }
}
