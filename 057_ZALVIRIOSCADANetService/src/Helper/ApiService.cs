using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Message;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.PublishSubscribe;

namespace ZALVIRIO.SCADA.NetService.Helper
{
    /// <summary>
    /// 本工程的数据接口：订阅对象变化、拉取订阅数据、读取报警、写变量。SocketApiServer 以它的公共方法
    /// 应答远程调用
    /// </summary>
    public class ApiService
    {
        /// <summary>
        /// The alarm collection that AlarmServiceModel subscribes on the remote.
        /// </summary>
        private const string AlarmCollectionPath = "Alarm._AlarmRecordCollection._AlarmCollection";

        /// <summary>
        /// Ids run on from a random start and are never used twice in a process, so an id kept by
        /// a client across a restart of either end finds no subscription and it subscribes again.
        /// </summary>
        private static int _lastId = new Random().Next(1, int.MaxValue / 2);

        private readonly ConcurrentDictionary<int, Subscription> _subscriptions = new ConcurrentDictionary<int, Subscription>();

        private static IProject Project
        {
            get { return ServerHostManager.GetServerHost().Project; }
        }

        public bool IsConnection()
        {
            return true;
        }

        /// <summary>
        /// Subscribes the objects of the project's object table named in ObjectPaths or matched by
        /// WildCardPatterns ('*' any text, '?' one character). Returns the subscription id, or -1
        /// without a PullSubSetting or a project.
        /// </summary>
        public int Subscribe(SubSetting setting)
        {
            var pull = setting as PullSubSetting;
            var project = Project;
            if (pull == null || project == null)
            {
                return -1;
            }
            var objects = new List<IBaseObject>();
            foreach (var path in pull.ObjectPaths ?? new List<string>())
            {
                if (project.Objects.TryGetValue(path, out var obj))
                {
                    objects.Add(obj);
                }
            }
            var patterns = (pull.WildCardPatterns ?? new List<string>())
                .Select(p => new Regex("^" + Regex.Escape(p).Replace("\\*", ".*").Replace("\\?", ".") + "$")).ToList();
            if (patterns.Count > 0)
            {
                objects.AddRange(project.Objects.Where(o => patterns.Any(p => p.IsMatch(o.Key))).Select(o => o.Value));
            }
            var id = Interlocked.Increment(ref _lastId);
            _subscriptions[id] = new Subscription(pull.DataCacheMode, objects.Distinct());
            return id;
        }

        public bool UnSubscribe(int id)
        {
            if (!_subscriptions.TryRemove(id, out var subscription))
            {
                return false;
            }
            subscription.Dispose();
            return true;
        }

        /// <summary>
        /// The changes since the last call; Succeed is false for an unknown id.
        /// </summary>
        public SubscribedMessage GetSubscribedMessage(int id)
        {
            if (!_subscriptions.TryGetValue(id, out var subscription))
            {
                return new SubscribedMessage { Succeed = false };
            }
            return new SubscribedMessage { Succeed = true, Data = subscription.Take() };
        }

        /// <summary>
        /// The project's alarm collection as JSON; empty when the project has none.
        /// </summary>
        public string ReadInitAlarms()
        {
            var project = Project;
            if (project == null || !project.Objects.TryGetValue(AlarmCollectionPath, out var alarms))
            {
                return string.Empty;
            }
            return JsonConvert.SerializeObject(alarms);
        }

        /// <summary>
        /// Sets each named tag to its value, converted to the tag's value type. A name that is no
        /// tag, a read-only tag or a value that does not convert is skipped and makes the result
        /// false.
        /// </summary>
        public bool WriteValues(List<ValueMsg> values)
        {
            var project = Project;
            var result = project != null;
            foreach (var msg in values ?? new List<ValueMsg>())
            {
                if (project == null || !project.Objects.TryGetValue(msg.FullName, out var obj) || !(obj is ITag tag) || tag.IsReadOnly)
                {
                    result = false;
                    continue;
                }
                try
                {
                    tag.Value = msg.Value is IConvertible && tag.ValueType != null ? Convert.ChangeType(msg.Value, tag.ValueType) : msg.Value;
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Ends every subscription.
        /// </summary>
        public void Close()
        {
            foreach (var id in _subscriptions.Keys)
            {
                UnSubscribe(id);
            }
        }

        /// <summary>
        /// The changes of the subscribed objects since the last Take: a tag's value changes
        /// (starting with its value when subscribed), other objects' property changes. With
        /// AllValue every change is kept; otherwise only the newest for each object and property.
        /// </summary>
        private class Subscription : IDisposable
        {
            private readonly DataCacheMode _mode;
            private readonly List<IBaseObject> _objects;
            private List<Msg> _messages = new List<Msg>();

            public Subscription(DataCacheMode mode, IEnumerable<IBaseObject> objects)
            {
                _mode = mode;
                _objects = objects.ToList();
                foreach (var obj in _objects)
                {
                    if (obj is ITag tag)
                    {
                        tag.ValueChanged += Tag_ValueChanged;
                        Add(new ValueMsg { FullName = tag.FullName, Value = tag.Value });
                    }
                    else if (obj is INotifyPropertyChanged notify)
                    {
                        notify.PropertyChanged += Object_PropertyChanged;
                    }
                }
            }

            public List<Msg> Take()
            {
                lock (_objects)
                {
                    var messages = _messages;
                    _messages = new List<Msg>();
                    return messages;
                }
            }

            public void Dispose()
            {
                foreach (var obj in _objects)
                {
                    if (obj is ITag tag)
                    {
                        tag.ValueChanged -= Tag_ValueChanged;
                    }
                    else if (obj is INotifyPropertyChanged notify)
                    {
                        notify.PropertyChanged -= Object_PropertyChanged;
                    }
                }
            }

            private void Tag_ValueChanged(object sender, TagChangedEventArgs e)
            {
                var tag = e.Tag ?? (ITag)sender;
                Add(new ValueMsg { FullName = tag.FullName, Value = tag.Value });
            }

            private void Object_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                var obj = (IBaseObject)sender;
                Add(new PropertyMsg { FullName = obj.FullName, PropertyName = e.PropertyName, Value = obj.GetPropertyValue(e.PropertyName) });
            }

            private void Add(Msg msg)
            {
                lock (_objects)
                {
                    if (_mode != DataCacheMode.AllValue)
                    {
                        _messages.RemoveAll(m => m.FullName == msg.FullName && (m as PropertyMsg)?.PropertyName == (msg as PropertyMsg)?.PropertyName);
                    }
                    _messages.Add(msg);
                }
            }
        }
    }
}
