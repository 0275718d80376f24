/*
 * Repeats a work delegate on its own background thread. Start creates the thread, and Run waits
 * the due time, then loops work and interval waits until Abort sets the volatile flag. Exceptions
 * from the work are swallowed, so one failure does not end the loop.
 */
using System;
using System.Threading;

namespace ZALVIRIO.SCADA.Helper
{
    /// <summary>
    /// 后台工作线程：延时 dueTime 毫秒后反复执行工作，每次之间间隔 interval 毫秒，直到 Abort
    /// </summary>
    public class AdvancedThread
    {
        private readonly Action<object> _work;
        private readonly object _state;
        private readonly int _interval;
        private readonly int _dueTime;
        private volatile bool _isAborted;
        private Thread _thread;

        /// <summary>
        /// This overload wraps a parameterless action and passes null state.
        /// </summary>
        public AdvancedThread(Action work, int interval = 0, int dueTime = 0)
            : this(state => work(), null, interval, dueTime)
        {
        }

        public AdvancedThread(Action<object> work, object state, int interval, int dueTime)
        {
            _work = work;
            _state = state;
            _interval = interval;
            _dueTime = dueTime;
        }

        public void Start()
        {
            // Clearing the flag lets an aborted instance start again on a new thread.
            _isAborted = false;
            _thread = new Thread(Run) { IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// Asks the loop to end; a running pass of the work finishes first.
        /// </summary>
        public void Abort()
        {
            _isAborted = true;
        }

        private void Run()
        {
            Wait(_dueTime);
            // With interval 0, Wait returns at once and the work runs back to back.
            while (!_isAborted)
            {
                try
                {
                    _work(_state);
                }
                catch (Exception)
                {
                }
                Wait(_interval);
            }
        }

        private void Wait(int milliseconds)
        {
            // Sleeps in short steps so Abort ends a long wait quickly.
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!_isAborted && DateTime.Now < end)
            {
                // A 250 ms wait sleeps 100, 100, then about 50 ms.
                Thread.Sleep(Math.Min(100, Math.Max(1, (int)(end - DateTime.Now).TotalMilliseconds)));
            }
        }
    }
}
