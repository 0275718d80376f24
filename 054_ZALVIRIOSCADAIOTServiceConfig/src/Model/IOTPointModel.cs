/*
 * Plain data record for one uploadable point: its entity, property id, source tag, template, and
 * report mode with interval and deadband.
 */
namespace ZALVIRIO.SCADA.IOTServiceConfig.Model
{
    public class IOTPointModel
    {
        public string EntityId { get; set; }
        public string IotPropertyId { get; set; }
        public string LinkTag { get; set; }
        public string TemplateId { get; set; }
        public string UpLoadType { get; set; }
        public long Interval { get; set; }
        public double DeadZone { get; set; }
    }
}
