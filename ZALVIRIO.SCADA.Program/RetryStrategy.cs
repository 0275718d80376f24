/*
 * Holds a program's retry settings and copies them member by member onto another IRetry. By
 * default the rule is disabled, with one retry after 1000 ms.
 */
namespace ZALVIRIO.SCADA.Program
{
    /// <summary>
    /// 重试规则（只用于执行一次的程序）：执行失败且重试条件成立时，先执行记录脚本，隔 Interval ms 再执行，最多 Count 次
    /// </summary>
    public interface IRetry
    {
        bool Enabled { get; set; }

        int Count { get; set; }

        /// <summary>
        /// 重试间隔 单位ms
        /// </summary>
        int Interval { get; set; }

        /// <summary>
        /// 重试条件表达式，空为总是重试
        /// </summary>
        string StuffScript { get; set; }

        /// <summary>
        /// 记录脚本：每次重试前执行
        /// </summary>
        string LogScript { get; set; }

        void Clone(IRetry target);
    }

    public class RetryStrategy : IRetry
    {
        public bool Enabled { get; set; }

        public int Count { get; set; } = 1;

        public int Interval { get; set; } = 1000;

        public string StuffScript { get; set; }

        public string LogScript { get; set; }

        /// <summary>
        /// Writes into an existing target instead of returning a new object. All five members are
        /// copied.
        /// </summary>
        public void Clone(IRetry target)
        {
            target.Enabled = Enabled;
            target.Count = Count;
            target.Interval = Interval;
            target.StuffScript = StuffScript;
            target.LogScript = LogScript;
        }
    }
}
