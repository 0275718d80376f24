/*
 * InvokeResult's outcome fields plus a typed Data payload of type T.
 */
using ZALVIRIO.MDC.HMI.Transform.Models;

namespace ZALVIRIO.MDC.HMI.Transform.Entities
{
    public class DataInvokeResult<T> : InvokeResult
    {
        public T Data { get; set; }
    }
}
