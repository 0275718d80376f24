/*
 * Enumerates the kinds of data link, numbered from 1 upward.
 */
namespace ZALVIRIO.SCADA.DataServiceConfig
{
    public enum DataLinkType
    {
        Queue = 1,
        Mqtt,
        RabbitMQ,
        OPCUAServer
    }
}
