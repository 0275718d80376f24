/*
 * Produces test values without hardware. Each ReadTags cycle advances one shared step counter and
 * derives every generated tag from it, so all tags of one kind move together. WriteTag stores the
 * value directly: memory tags keep it, while generated tags are overwritten on the next cycle.
 */
using System;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IO.Simulator
{
    /// <summary>
    /// 仿真设备：每个周期按变量的寄存器生成值——Ramp 递增、Random 随机、Sine 正弦、Square 方波，
    /// 都在 SimulatorConfig 的上下限之间（布尔变量每周期翻转）；其他寄存器为内存，写入的值原样读回
    /// </summary>
    public class SimulatorDevice : BaseDevice
    {
        private readonly Random _random = new Random();
        private long _step;

        public SimulatorDevice()
        {
            ProtocolConfig = new SimulatorConfig();
        }

        private SimulatorConfig Config
        {
            get { return ProtocolConfig as SimulatorConfig ?? new SimulatorConfig(); }
        }

        public override int PollRate
        {
            get { return Config.Cycle > 0 ? Config.Cycle : base.PollRate; }
        }

        protected override bool ReadTags()
        {
            var config = Config;
            // A MaxValue below MinValue is raised to MinValue, so the range is never negative.
            double min = config.MinValue, max = Math.Max(config.MaxValue, config.MinValue);
            var step = _step++;
            foreach (var tag in IoTags)
            {
                var kind = (tag.Address?.Register ?? string.Empty).Trim().ToLowerInvariant();
                object value;
                switch (kind)
                {
                    case "ramp":
                        // Counts up from min by one per cycle and wraps; with min 0 and max 100
                        // the period is 101 steps, giving 0 through 100.
                        value = min + step % (long)(max - min + 1);
                        break;
                    case "random":
                        value = min + _random.NextDouble() * (max - min);
                        break;
                    case "sine":
                        // One full sine period takes 20 steps: step 5 gives sin(π/2)=1, so the
                        // value is max, and step 15 gives sin(3π/2)=-1, so the value is min.
                        value = min + (max - min) * (1 + Math.Sin(step * Math.PI / 10)) / 2;
                        break;
                    case "square":
                        value = step % 2 == 0 ? min : max;
                        break;
                    default:
                        // 内存变量：保持已写入的值
                        tag.UpdateValue(tag.Value, (ushort)DataQuality.Good);
                        continue;
                }
                if (tag.ValueType == typeof(bool))
                {
                    // Boolean tags ignore the generated number and alternate, false on even steps
                    // and true on odd ones.
                    value = step % 2 == 1;
                }
                tag.UpdateValue(value, (ushort)DataQuality.Good);
            }
            return true;
        }

        protected override bool WriteTag(IIOTag tag, object value)
        {
            tag.UpdateValue(value, (ushort)DataQuality.Good);
            return true;
        }
    }
}
