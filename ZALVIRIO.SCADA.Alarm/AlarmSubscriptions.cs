/*
 * Buffers alarm changes for each subscriber. Add seeds a buffer with a copy of the current
 * records, OnAlarmChanged appends each record to every buffer, and Take drains one buffer. Each
 * buffer list serves as its own lock for both appending and draining.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ZALVIRIO.SCADA.Alarm
{
    /// <summary>
    /// 报警订阅：订阅 ID → 自上次读取以来产生或恢复的报警（首次读取为订阅时尚未恢复的报警）
    /// </summary>
    public class AlarmSubscriptions
    {
        private readonly ConcurrentDictionary<long, List<AlarmRecord>> _changes = new ConcurrentDictionary<long, List<AlarmRecord>>();

        public List<long> Ids => _changes.Keys.ToList();

        /// <summary>
        /// Adding an ID that already exists replaces its buffer, which drops any changes not yet
        /// taken.
        /// </summary>
        public void Add(long id, IEnumerable<AlarmRecord> current) => _changes[id] = current.ToList();

        public bool Contains(long id) => _changes.ContainsKey(id);

        public void Remove(long id) => _changes.TryRemove(id, out _);

        public void Clear() => _changes.Clear();

        /// <summary>
        /// 取出并清空该订阅的报警变化；未知 ID 为空表
        /// </summary>
        public List<AlarmRecord> Take(long id)
        {
            if (!_changes.TryGetValue(id, out var changes))
            {
                return new List<AlarmRecord>();
            }
            // Copying and clearing under the same lock means a record appended concurrently lands
            // either in this result or in the next one.
            lock (changes)
            {
                var records = changes.ToList();
                changes.Clear();
                return records;
            }
        }

        /// <summary>
        /// 报警模块的 AlarmChanged：记入每个订阅
        /// </summary>
        public void OnAlarmChanged(object sender, AlarmRecord record)
        {
            foreach (var changes in _changes.Values)
            {
                lock (changes)
                {
                    changes.Add(record);
                }
            }
        }
    }
}
