/*
 * Key and untyped Value that Topic reads from a request and forwards.
 */
namespace ZALVIRIO.MDC.HMI.Transform.Models
{
    public class WriteTopicValue
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }
}
