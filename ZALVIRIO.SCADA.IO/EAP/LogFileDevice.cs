/*
 * Polls a folder of log files: each cycle lists the folder oldest first, reads each file's text
 * into EAPContent.Update, moves it to the history folder, then deletes expired history. Without a
 * history folder the newest file is read again every cycle and nothing moves.
 */
using System;
using System.IO;
using System.Linq;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.EAP.LogFile
{
    /// <summary>
    /// 日志文件设备：每个读取周期（ReadCycle 毫秒，未设时按变量周期）按修改时间先后读日志位置（DataFileConfig）文件夹中的文件，
    /// 内容按 ContentType 取值到变量（见 EAPContent），读过的文件移入历史日志位置（HistoryFileConfig），
    /// 历史文件修改时间超过 LogExpireDay 天的删除；未设历史位置时文件留在原处，每周期只读最新的一个。日志文件夹不存在时连接失败
    /// </summary>
    public class LogFileDevice : BaseDevice
    {
        public LogFileDevice()
        {
            ProtocolConfig = new LogFileConfig();
        }

        private LogFileConfig Config
        {
            // Falls back to default settings when ProtocolConfig holds another type.
            get { return ProtocolConfig as LogFileConfig ?? new LogFileConfig(); }
        }

        public override int PollRate
        {
            get { return Config.ReadCycle > 0 ? Config.ReadCycle : base.PollRate; }
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            return Directory.Exists(Config.DataFileConfig?.LogLocation);
        }

        protected override bool ReadTags()
        {
            var history = Config.HistoryFileConfig?.LogLocation;
            var files = new DirectoryInfo(Config.DataFileConfig.LogLocation).GetFiles().OrderBy(f => f.LastWriteTimeUtc).ToList();
            // Oldest first, so when several files arrive in one cycle the newest file's values are
            // the ones left in the tags.
            foreach (var file in string.IsNullOrEmpty(history) ? files.TakeLast(1) : files)
            {
                // The text is read before the move; MoveTo with overwrite replaces a same-named
                // file already in history.
                var text = File.ReadAllText(file.FullName);
                if (!string.IsNullOrEmpty(history))
                {
                    Directory.CreateDirectory(history);
                    file.MoveTo(Path.Combine(history, file.Name), true);
                }
                EAPContent.Update(IoTags, Config.ContentType, text);
            }
            if (!string.IsNullOrEmpty(history) && Config.LogExpireDay > 0 && Directory.Exists(history))
            {
                // Example: with LogExpireDay 7, history files last written more than 7 days before
                // now are deleted.
                foreach (var old in new DirectoryInfo(history).GetFiles().Where(f => f.LastWriteTime < DateTime.Now.AddDays(-Config.LogExpireDay)))
                {
                    old.Delete();
                }
            }
            return true;
        }
    }
}
