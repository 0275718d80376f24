/*
 * Defines the shared result shape (success flag, message, error code), a loose Code/Data response
 * body and the ErrorCode list.
 */
namespace ZALVIRIO.MDC.HMI.Transform.Models
{
    public class InvokeResult
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public ErrorCode ErrorCode { get; set; }
    }
    public class ResponseBody
    {
        public int Code { get; set; }
        public object Data { get; set; }
    }
    /// <summary>
    /// Numbered 0 to 10; an ErrorCode never assigned is 0, which reads as IllegalAddress.
    /// </summary>
    public enum ErrorCode
    {
        IllegalAddress = 0,
        IllegalDataValue = 1,
        DeviceError = 2,
        DeviceBusy = 3,
        DeviceVerifyFailed = 4,
        UnsupportedCommand = 5,
        ProtectedMemory = 6,
        UnableDetermine = 7,
        VerifyFailed = 8,
        NoConformProtocol = 9,
        DeviceNoResponse = 10,
    }
}
