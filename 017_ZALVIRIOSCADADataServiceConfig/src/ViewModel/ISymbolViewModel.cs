/*
 * Declares the three symbol strings a format editor exposes, and a quality-of-service level enum
 * with values 0, 1 and 2.
 */
namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
    public interface ISymbolViewModel
    {
        string MessageSplitSymbol { get; set; }

        string KeyValueSymbol { get; set; }

        string VariableSymbol { get; set; }
    }

    /// <summary>
    /// Qos 等级
    /// </summary>
    public enum QosLevel
    {
        QoS0 = 0,
        QoS1 = 1,
        QoS2 = 2,
    }
}
