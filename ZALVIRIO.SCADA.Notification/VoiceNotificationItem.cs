/*
 * Announces an event on the local machine. Notify builds the text from Contents, then on a
 * background task either plays VoiceFile or speaks the text with the system speech synthesizer,
 * and logs any failure instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.Speech.Synthesis;
using System.Threading.Tasks;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Event.Model;
using ZALVIRIO.SCADA.Notification.Helper;

namespace ZALVIRIO.SCADA.Notification
{
    /// <summary>
    /// 语音通知：在本机播放声音文件或播报发送内容
    /// </summary>
    public class VoiceNotificationItem : BaseNotificationItem
    {
        public override NotificationType NotificationType
        {
            get { return NotificationType.Voice; }
        }

        public List<string> Contents { get; set; } = new List<string>();

        /// <summary>
        /// 循环播放声音文件
        /// </summary>
        public bool IsLoop { get; set; }

        public VoiceType VoiceType { get; set; }

        public string VoiceFile { get; set; }

        public override void Notify(EventRecord record)
        {
            var text = ContentHelper.GetContent(record, Contents, ContainTitle);
            Task.Run(() =>
            {
                try
                {
                    if (VoiceType == VoiceType.File)
                    {
                        // In file mode the text built above is not used.
                        var player = new SoundPlayer(VoiceFile);
                        if (IsLoop)
                        {
                            // PlayLooping returns at once and the sound keeps playing in the
                            // background, while PlaySync blocks this task until the file ends.
                            player.PlayLooping();
                        }
                        else
                        {
                            player.PlaySync();
                        }
                    }
                    else
                    {
                        // Speak blocks until the whole text is spoken, and the synthesizer is
                        // disposed afterwards.
                        using (var synthesizer = new SpeechSynthesizer())
                        {
                            synthesizer.Speak(text);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("语音通知 " + FullName + " 播放失败：" + ex.Message);
                }
            });
        }
    }
}
