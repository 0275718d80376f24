/*
 * Drives one program item on a polling clock. The owner calls Tick over and over, and each call
 * after the due time checks the start rule, runs the script and uses the execute type to decide
 * whether to stay active. Scripts and expressions share one script scope built from a copy of the
 * globals, and compiled code is cached by its text. Event rules are subscribed in the constructor;
 * item handlers store the latest EventSender, which IsMet takes on the next check, and Dispose
 * detaches those handlers. The cancellation token only cuts short the waits between retries.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Event;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Event;
using ZALVIRIO.SCADA.Event.Model;
using ZALVIRIO.SCADA.Program.ScriptsRule;

namespace ZALVIRIO.SCADA.Program
{
    /// <summary>
    /// 一个程序的运行：每个执行间隔判断一次条件；开始条件成立后按执行方式执行程序
    /// </summary>
    internal class ProgramExecutor : IDisposable
    {
        private readonly IProgramItem _item;
        private readonly ScriptEngine _engine;
        private readonly ScriptScope _scope;
        private readonly CancellationToken _token;
        /// <summary>
        /// The key joins kind and text, so the same string compiled as an expression and as
        /// statements gets two entries; entries are never removed.
        /// </summary>
        private readonly Dictionary<string, CompiledCode> _compiled = new Dictionary<string, CompiledCode>();
        private readonly List<Action> _unsubscribes = new List<Action>();
        /// <summary>
        /// Starts as DateTime.MinValue, so the first Tick always goes ahead.
        /// </summary>
        private DateTime _next;
        private bool _active;
        /// <summary>
        /// Makes a start rule that is neither expression nor event hold only on the first check in
        /// this executor's lifetime.
        /// </summary>
        private bool _startedOnce;
        private int _count;
        /// <summary>
        /// Null until the first evaluation, so a Chanage rule can't hold on its first check.
        /// </summary>
        private bool? _lastStart;
        private bool? _lastStop;
        /// <summary>
        /// Written by event handlers on other threads and taken with Interlocked.Exchange; events
        /// arriving between two checks collapse to the last one.
        /// </summary>
        private EventSender _startEvent;
        private EventSender _stopEvent;

        public ProgramExecutor(IProgramItem item, ScriptEngine engine, IDictionary<string, object> globals, CancellationToken token)
        {
            _item = item;
            _engine = engine;
            _token = token;
            // The globals are copied, so variables that a script sets stay in this program's
            // scope.
            _scope = engine.CreateScope(new Dictionary<string, object>(globals));
            Subscribe(Strategy.StartScriptRule, sender => _startEvent = sender);
            Subscribe(Strategy.StopScriptRule, sender => _stopEvent = sender);
        }

        public IProgramItem Item
        {
            get { return _item; }
        }

        private IScriptStrategy Strategy
        {
            get { return _item.ScriptStrategy; }
        }

        /// <summary>
        /// Does nothing before the next execution time. Idle, it checks the start condition and,
        /// when it holds, begins: once, ExecuteCount times, or until the stop condition holds
        /// after a run; one run per interval.
        /// </summary>
        public void Tick(DateTime now)
        {
            if (now < _next)
            {
                return;
            }
            // At least 10 ms passes between checks; for example an interval of 0 gives 10 ms and
            // 500 gives 500 ms. The due time is set before the run, so a run longer than the
            // interval makes the next Tick due at once.
            _next = now.AddMilliseconds(Math.Max(Strategy.ExecuteInterval, 10));
            try
            {
                if (!_active)
                {
                    if (!IsMet(Strategy.StartScriptRule, true, ref _lastStart, ref _startEvent))
                    {
                        return;
                    }
                    // Starting a cycle resets the count and the stop-rule state, so a Chanage stop
                    // rule compares only within this cycle and stop events from before the start
                    // are dropped.
                    _active = true;
                    _count = 0;
                    _lastStop = null;
                    _stopEvent = null;
                }
                Run();
                _count++;
                switch (Strategy.ExecuteType)
                {
                    case ExecuteType.Recycle:
                        // For example, with ExecuteCount 3, counts 1 and 2 keep the program active
                        // and count 3 ends the cycle; a count of 0 or 1 gives one run.
                        _active = _count < Strategy.ExecuteCount;
                        break;
                    case ExecuteType.Until:
                        // The stop rule is checked after the run, so an Until program always runs
                        // at least once per start.
                        _active = !IsMet(Strategy.StopScriptRule, false, ref _lastStop, ref _stopEvent);
                        break;
                    // Once, and any other type, runs once per start.
                    default:
                        _active = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any error that reaches here ends the cycle, and the next due Tick checks the
                // start rule again.
                _active = false;
                Logger.Error("程序 " + _item.FullName + " 执行异常：" + ex.Message);
            }
        }

        /// <summary>
        /// None holds once as a start rule (at start) and never as a stop rule. An expression holds
        /// while true (Positive), while false (Reverse), or when its truth differs from the last
        /// check (Chanage). An event rule holds once per event of its items.
        /// </summary>
        private bool IsMet(IScriptRule rule, bool isStart, ref bool? last, ref EventSender fired)
        {
            if (rule is ExpressionScriptRule expression)
            {
                // The expression is evaluated on every check whatever the condition type, so last
                // always holds the latest truth value.
                var value = IsTrue(expression.Expression);
                var previous = last;
                last = value;
                switch (expression.ConditionType)
                {
                    case ExpressionConditionType.Positive:
                        return value;
                    case ExpressionConditionType.Reverse:
                        return !value;
                    default:
                        // For example, false then true holds, while true then true does not.
                        return previous.HasValue && previous.Value != value;
                }
            }
            if (rule is EventScriptRule)
            {
                // The sender is taken and cleared in one step, so an event used by one check can't
                // satisfy the next.
                var sender = Interlocked.Exchange(ref fired, null);
                if (sender == null)
                {
                    return false;
                }
                // Scripts can read the sender as the variable EventSender, which replaces any
                // earlier one.
                _scope.SetVariable("EventSender", sender);
                return true;
            }
            // Reached for any rule that is neither expression nor event, including null.
            if (isStart && !_startedOnce)
            {
                _startedOnce = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Skipped when the parameter check fails. A run fails when the script raises or the
        /// completion rule is false; a program executed once is then retried, as its retry rule
        /// says, while the retry condition holds.
        /// </summary>
        private void Run()
        {
            // A false parameter check skips the run, but Tick still counts it.
            if (!string.IsNullOrWhiteSpace(_item.ParaCheckExpress) && !IsTrue(_item.ParaCheckExpress))
            {
                return;
            }
            // retried counts the failures after the first attempt; for example, a retry Count of 2
            // allows up to three executions.
            for (var retried = 0; !Execute(); retried++)
            {
                var retry = _item.Retry;
                // Only programs of type Once retry; other types move on to their next tick.
                if (Strategy.ExecuteType != ExecuteType.Once || retry == null || !retry.Enabled || retried >= retry.Count)
                {
                    return;
                }
                if (!string.IsNullOrWhiteSpace(retry.StuffScript) && !IsTrue(retry.StuffScript))
                {
                    return;
                }
                if (!string.IsNullOrWhiteSpace(retry.LogScript))
                {
                    Compile(retry.LogScript, SourceCodeKind.Statements).Execute(_scope);
                }
                // Waits Interval milliseconds between attempts; WaitOne returns true when the
                // token is cancelled, and that abandons the retries.
                if (_token.WaitHandle.WaitOne(Math.Max(retry.Interval, 0)))
                {
                    return;
                }
            }
        }

        private bool Execute()
        {
            try
            {
                Compile(_item.ScriptContent ?? string.Empty, SourceCodeKind.Statements).Execute(_scope);
                // With no completion expression, a run that raises nothing counts as a success.
                return string.IsNullOrWhiteSpace(_item.AccomplishExpress) || IsTrue(_item.AccomplishExpress);
            }
            catch (Exception ex)
            {
                Logger.Error("程序 " + _item.FullName + " 执行失败：" + ex.Message);
                return false;
            }
        }

        private bool IsTrue(string expression)
        {
            // The expression's value is converted to bool by the engine's own conversion rules,
            // and a value that can't convert throws.
            return _engine.Operations.ConvertTo<bool>(Compile(expression, SourceCodeKind.Expression).Execute(_scope));
        }

        private CompiledCode Compile(string text, SourceCodeKind kind)
        {
            var key = kind + ":" + text;
            if (!_compiled.TryGetValue(key, out var code))
            {
                code = _engine.CreateScriptSourceFromString(text, kind).Compile();
                _compiled[key] = code;
            }
            return code;
        }

        /// <summary>
        /// An event rule names event items of the project's event module by full name.
        /// </summary>
        private void Subscribe(IScriptRule rule, Action<EventSender> fire)
        {
            if (!(rule is EventScriptRule eventRule))
            {
                return;
            }
            var objects = ServerHostManager.GetServerHost().Project.Objects;
            foreach (var name in eventRule.Events)
            {
                // A name missing from the project, or one that names another kind of object, is
                // logged and skipped, and the rule still listens to the rest.
                if (!objects.TryGetValue(name, out var obj) || !(obj is EventItem item))
                {
                    Logger.Warn("程序 " + _item.FullName + " 的事件不存在：" + name);
                    continue;
                }
                // Each event becomes a new EventSender that carries the item and the record's
                // source, time and data, and it replaces the pending sender.
                EventHandler<EventRecord> handler = (s, record) => fire(new EventSender(item, new CustomEnventArg { FullName = record.Source, TimeStamp = record.Time, ObjData = record.Data }));
                item.Triggered += handler;
                // Kept so that Dispose detaches this exact delegate.
                _unsubscribes.Add(() => item.Triggered -= handler);
            }
        }

        public void Dispose()
        {
            // The handlers are removed once; a second Dispose finds the list empty.
            _unsubscribes.ForEach(unsubscribe => unsubscribe());
            _unsubscribes.Clear();
        }
    }
}
