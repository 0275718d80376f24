/*
 * Trims an MQTT client ID for use as the gateway's entity mark; null becomes an empty string.
 */
namespace ZALVIRIO.SCADA.IOTService.Helper
{
    public static class IIOTHelper
    {
        /// <summary>
        /// 网关在IOT平台上的实体标识：即其MQTT客户端ID（网关自身的实体Id与客户端ID相同）
        /// </summary>
        public static string GetIotEntityMark(string mqttId)
        {
            return mqttId?.Trim() ?? string.Empty;
        }
    }
}
