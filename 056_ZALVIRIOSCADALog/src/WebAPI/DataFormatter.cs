/*
 * Output formats for the web API, where only JSON is defined.
 */
namespace ZALVIRIO.SCADA.Log.WebAPI
{
    public enum DataFormatter
    {
        Json = 0,
    }
}
