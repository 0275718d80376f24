namespace ZALVIRIO.SCADA.Log
{
    /// <summary>
    /// Values are powers of two, so levels can be combined as bit flags.
    /// </summary>
    public enum LogLevel
    {
        //严重错误级别
        Fatal = 32,
        //一般错误级别
        Error = 16,
        //警告级别
        Warn = 8,
        //一般级别
        Info = 4,
        //调试级
        Debug = 2,
        //追踪级
        Trace = 1,
    }
}
