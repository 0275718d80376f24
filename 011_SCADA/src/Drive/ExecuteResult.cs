namespace SCADA.Drive
{
    /// <summary>
    /// The outcome of a device call. It converts from and to its value, so a driver may return a
    /// plain value and a caller may test the result as one.
    /// </summary>
    public class ExecuteResult<T>
    {
        public ExecuteResult()
        {
        }

        public ExecuteResult(T returnValue)
        {
            ReturnValue = returnValue;
            IsSucceed = true;
        }

        /// <summary>
        /// 调用是否执行成功
        /// </summary>
        public bool IsSucceed { get; set; }

        public string ErrorMessage { get; set; }

        public T ReturnValue { get; set; }

        public static implicit operator ExecuteResult<T>(T value)
        {
            return new ExecuteResult<T>(value);
        }

        public static implicit operator T(ExecuteResult<T> result)
        {
            return result == null ? default(T) : result.ReturnValue;
        }
    }
}
