/*
 * Carries the outcome of a device operation: a success flag, a message and an ErrorCode, plus an
 * optional Data payload.
 */
using ZALVIRIO.SCADA.IOCore.Error;

namespace ZALVIRIO.SCADA.IOCore.Command
{
    /// <summary>
    /// 设备操作结果
    /// </summary>
    public class InvokeResult
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        public ErrorCode ErrorCode { get; set; }

        public object Data { get; set; }
    }
}
