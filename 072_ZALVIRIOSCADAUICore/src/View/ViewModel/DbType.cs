/*
 * Database kinds for the view model; only Influxdb exists.
 */
namespace ZALVIRIO.SCADA.UICore.View.ViewModel
{
    public enum DbType
    {
        Influxdb
    }
}
