/*
 * Watches the tags linked to a link's topic items and hands each publication to the link's
 * channel. Start looks up each item's tag and calls Watch, which attaches either a ValueChanged
 * handler or a periodic timer according to the item's dispatcher pattern and records how to undo
 * it. Stop runs those undo actions. Each publication builds a topic and a message, then calls
 * IDataChannel.Publish; exceptions are logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Diapatcher;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.DataService.Templates;

namespace ZALVIRIO.SCADA.DataService
{
    /// <summary>
    /// 按主题项的发送方式把关联变量发布到链路通道：
    /// 变化即发（OnDemand、None、All）、超出死区才发（OnDemandWithConsistentOnChange）、
    /// 定时发（Timer）、定时检查变化（OnDemandAtTimerRate）；其余方式与只写项不发布。
    /// </summary>
    public class TopicPublisher
    {
        private readonly GroupLink _link;
        private readonly IDataChannel _channel;
        /// <summary>
        /// Resolves a full name to a project object. The first constructor looks names up in the
        /// current project and yields null when there is no project or no such object.
        /// </summary>
        private readonly Func<string, IBaseObject> _find;
        /// <summary>
        /// Holds the undo actions from Watch. Stop runs each one once and then empties the list.
        /// </summary>
        private readonly List<Action> _stops = new List<Action>();

        public TopicPublisher(GroupLink link, IDataChannel channel)
            : this(link, channel, path => ServerHostManager.GetServerHost().Project?.Objects.GetValueOrDefault(path))
        {
        }

        /// <param name="find">The project object of a full name, or null.</param>
        public TopicPublisher(GroupLink link, IDataChannel channel, Func<string, IBaseObject> find)
        {
            _link = link;
            _channel = channel;
            _find = find;
        }

        public void Start()
        {
            foreach (var item in _link.GetItems())
            {
                // Items of any other mode, including ReadWrite and unrecognised strings, are
                // watched.
                if (item.RWModel == "WriteOnly")
                {
                    continue;
                }
                // An item whose path is empty, unknown or not a tag is logged and skipped. Start
                // does not retry it later.
                var tag = string.IsNullOrEmpty(item.FullTagPath) ? null : _find(item.FullTagPath) as ITag;
                if (tag == null)
                {
                    Logger.Warn("主题项 " + item.FullName + " 的关联变量不存在：" + item.FullTagPath);
                    continue;
                }
                Watch(item, tag);
            }
        }

        public void Stop()
        {
            foreach (var stop in _stops)
            {
                stop();
            }
            _stops.Clear();
        }

        private void Watch(TopicItem item, ITag tag)
        {
            var setting = item.DispatcherConfig ?? new DispatcherSetting();
            // The gate, sent and last values live in this closure and are shared only by this
            // item's handler or timer.
            var gate = new object();
            var sent = false;
            object last = null;
            // Sends the value when it differs from the last one sent by more than the dead zone.
            Action sendChanged = () =>
            {
                lock (gate)
                {
                    var value = tag.Value;
                    // The first value is always sent. Later values are compared with the last
                    // value sent, not the last one seen, so a slow drift builds up until it
                    // exceeds the dead zone.
                    if (sent && !Differs(last, value, setting.DeadZone))
                    {
                        return;
                    }
                    sent = true;
                    last = value;
                    Publish(item, tag);
                }
            };
            EventHandler<TagChangedEventArgs> handler = null;
            Timer timer = null;
            switch (setting.DispatcherPattern)
            {
                case DispatcherPattern.None:
                case DispatcherPattern.OnDemand:
                case DispatcherPattern.All:
                    // Every change publishes, with no dead-zone check.
                    handler = (s, e) => Publish(item, tag);
                    break;
                case DispatcherPattern.OnDemandWithConsistentOnChange:
                    handler = (s, e) => sendChanged();
                    break;
                case DispatcherPattern.Timer:
                case DispatcherPattern.OnDemandAtTimerRate:
                    // The period has a floor of 100 ms. The first publish comes one period after
                    // Start, not at once.
                    var period = Math.Max(setting.Interval, 100);
                    var onChange = setting.DispatcherPattern == DispatcherPattern.OnDemandAtTimerRate;
                    timer = new Timer(_ => { if (onChange) sendChanged(); else Publish(item, tag); }, null, period, period);
                    break;
                default:
                    // Any other pattern attaches nothing, so the item never publishes.
                    return;
            }
            if (handler != null)
            {
                tag.ValueChanged += handler;
                // The undo action captures this handler instance, so only this item's subscription
                // is removed.
                _stops.Add(() => tag.ValueChanged -= handler);
            }
            if (timer != null)
            {
                _stops.Add(() => timer.Dispose());
            }
        }

        private static bool Differs(object last, object value, double deadZone)
        {
            // Numbers and booleans are compared as doubles. Strings, dates, nulls and other
            // objects are compared with Equals.
            if (last is IConvertible && value is IConvertible && !(last is string) && !(value is string) && !(last is DateTime) && !(value is DateTime))
            {
                var change = Math.Abs(Convert.ToDouble(value, CultureInfo.InvariantCulture) - Convert.ToDouble(last, CultureInfo.InvariantCulture));
                // Example with a dead zone of 0.5: going from 10.0 to 10.4 changes by 0.4 and is
                // not sent, while 10.6 changes by 0.6 and is sent. A dead zone of 0 or less sends
                // on any nonzero change.
                return deadZone > 0 ? change > deadZone : change != 0;
            }
            return !Equals(last, value);
        }

        /// <summary>
        /// The topic is the item's custom topic, else its template's topic format, else its full
        /// name with '/' between the parts; the message is the template's message format, else the
        /// value as text.
        /// </summary>
        private void Publish(TopicItem item, ITag tag)
        {
            try
            {
                var template = string.IsNullOrEmpty(item.TemplateName) ? null : _link.Templates[item.TemplateName];
                Func<string, string, object> values = (path, name) => GetValue(item, tag, path, name);
                // Example: with no custom topic or template, the full name "Link1.Items.T1" gives
                // the topic "Link1/Items/T1".
                var topic = !string.IsNullOrEmpty(item.CustomTopic) ? item.CustomTopic
                    : !string.IsNullOrEmpty(template?.TopicTemplate?.Format) ? template.TopicTemplate.Fill(values)
                    : item.FullName.Replace('.', '/');
                var message = template?.MessageTemplate != null ? template.MessageTemplate.Fill(values)
                    : Convert.ToString(tag.Value, CultureInfo.InvariantCulture);
                _channel.Publish(item, topic, message);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }
        }

        /// <summary>
        /// "path#Property" reads a property of a project object; otherwise Key is the item's name,
        /// TimeStamp, MsTimeStamp and SecondTimeStamp the tag's time (now when the tag has none),
        /// and any other name a property of the tag.
        /// </summary>
        private object GetValue(TopicItem item, ITag tag, string path, string name)
        {
            if (path != null)
            {
                // A variable such as "$Tag.T1#Value$" reads a property of any project object by
                // full name. An unknown object gives null, which leaves the variable in the text
                // as written.
                return _find(path)?.GetPropertyValue(name);
            }
            var time = tag.TimeStamp == default(DateTime) ? DateTime.Now : tag.TimeStamp;
            switch (name)
            {
                case "Key":
                    return item.Name;
                case "TimeStamp":
                    return time;
                case "MsTimeStamp":
                    // A time whose Kind is Local or Unspecified is read as local time when
                    // converted to Unix time.
                    return new DateTimeOffset(time).ToUnixTimeMilliseconds();
                case "SecondTimeStamp":
                    return new DateTimeOffset(time).ToUnixTimeSeconds();
                default:
                    return tag.GetPropertyValue(name);
            }
        }
    }
}
