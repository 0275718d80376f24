/*
 * Result of a call as a success flag, an error message and a returned body string.
 */
namespace ZALVIRIO.SCADA.Common.Helper
{
    /// <summary>
    /// 调用结果
    /// </summary>
    public class InvokeMessage
    {
        public bool IsSuccess { get; set; }

        public string ErrorMsg { get; set; }

        public string ReturnBody { get; set; }
    }
}
