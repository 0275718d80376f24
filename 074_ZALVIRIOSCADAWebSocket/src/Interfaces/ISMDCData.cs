/*
 * Declares a timestamped data record identified by source, data type and key, with an untyped
 * value.
 */
namespace ZALVIRIO.SCADA.WebSocket.Interfaces
{
    /// <summary>
    /// SMDC数据接口
    /// </summary>
    public interface ISMDCData : ZALVIRIO.SCADA.Common.Interfaces.ITimeData
    {
        string Source { get; set; }

        string DataType { get; set; }

        string Key { get; set; }

        object Value { get; set; }
    }
}
