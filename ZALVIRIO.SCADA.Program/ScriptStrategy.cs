/*
 * Defines how a program runs: once, a fixed number of times, or until a stop rule holds. It also
 * holds the interval, the start and stop rules and the thread number. Clone copies the plain
 * values and gives the target its own copies of both rules through a JSON round trip.
 */
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Program.ScriptsRule;

namespace ZALVIRIO.SCADA.Program
{
    /// <summary>
    /// 执行方式：一次、多次（ExecuteCount 次）、直到（停止条件成立）
    /// </summary>
    public enum ExecuteType
    {
        Once,
        Recycle,
        Until
    }

    /// <summary>
    /// 执行策略
    /// </summary>
    public interface IScriptStrategy
    {
        string Name { get; set; }

        ExecuteType ExecuteType { get; set; }

        int ExecuteCount { get; set; }

        /// <summary>
        /// 执行间隔(ms)
        /// </summary>
        int ExecuteInterval { get; set; }

        IScriptRule StartScriptRule { get; set; }

        IScriptRule StopScriptRule { get; set; }

        /// <summary>
        /// 线程号：-1 为自动（独占一个线程），同号的程序在同一线程中依次执行
        /// </summary>
        int ThreadNum { get; set; }

        /// <summary>
        /// 复制到 target，条件也复制
        /// </summary>
        void Clone(IScriptStrategy target);
    }

    public class ScriptStrategy : IScriptStrategy
    {
        /// <summary>
        /// TypeNameHandling.All writes $type on every object, including the root. This lets the
        /// non-generic DeserializeObject in CloneRule rebuild the concrete rule class, which the
        /// cast to IScriptRule needs.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

        public string Name { get; set; }

        public ExecuteType ExecuteType { get; set; } = ExecuteType.Once;

        public int ExecuteCount { get; set; } = 1;

        public int ExecuteInterval { get; set; } = 1000;

        /// <summary>
        /// Both rules default to NoneScriptRule, so a new strategy has no start or stop condition.
        /// </summary>
        public IScriptRule StartScriptRule { get; set; } = new NoneScriptRule();

        public IScriptRule StopScriptRule { get; set; } = new NoneScriptRule();

        /// <summary>
        /// ProgramServer.Start treats any negative value as a thread of the program's own.
        /// </summary>
        public int ThreadNum { get; set; } = -1;

        public void Clone(IScriptStrategy target)
        {
            target.Name = Name;
            target.ExecuteType = ExecuteType;
            target.ExecuteCount = ExecuteCount;
            target.ExecuteInterval = ExecuteInterval;
            // The rule editors change rules in place, so the copy gets rules of its own.
            target.StartScriptRule = CloneRule(StartScriptRule);
            target.StopScriptRule = CloneRule(StopScriptRule);
            target.ThreadNum = ThreadNum;
        }

        private static IScriptRule CloneRule(IScriptRule rule)
        {
            // A null rule stays null. Otherwise the rule is serialized with its type name and read
            // back; for example, an ExpressionScriptRule returns as a new object with the same
            // Expression and ConditionType. ScriptMode is computed from the class, so skipping it
            // in JSON loses nothing.
            return rule == null ? null : (IScriptRule)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(rule, Settings), Settings);
        }
    }
}
