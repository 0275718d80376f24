/*
 * Drives an injection machine through a shared folder: each cycle ReadTags writes a REPORT job
 * listing the tags' registers, writes the session request that executes it, waits for the session
 * response and then reads the report files. ReadReports merges each file's header and last row
 * into a name-to-value map used by both ReadTags and GetSystemPara.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IO.EUROMAP63
{
    /// <summary>
    /// EUROMAP 63 注塑机：经共享文件夹交换文件。每个报告周期（CycleTime 秒）在 ShareFolder 写作业文件 REPORT0000.JOB
    /// （REPORT 作业，参数为变量的寄存器，如 @ActCntCyc）和会话请求 SESS0000.REQ，等机器写出会话应答 SESS0000.RSP
    /// （Timeout 毫秒，未设时一个报告周期），再读文件夹中符合 DataFileType 的报告文件（首行参数名，末行值，逗号分隔），
    /// 按列名更新变量。应答含 ERROR 或报告中没有的参数，变量为 Bad；共享文件夹不可达时不连接。只读
    /// </summary>
    public class EUROMAP63Device : BaseDevice
    {
        private EUROMAP63Config Config => ProtocolConfig as EUROMAP63Config;

        /// <summary>
        /// CycleTime is in seconds; with no config it counts as 10, giving 10000 ms.
        /// </summary>
        public override int PollRate => (Config?.CycleTime ?? 10) * 1000;

        /// <summary>
        /// 报告文件表头中的参数名（机器写过报告后才有）
        /// </summary>
        public List<string> GetSystemPara()
        {
            try
            {
                return ReadReports().Keys.ToList();
            }
            catch (Exception)
            {
                return new List<string>();
            }
        }

        protected override bool Connect(IOCore.Channel.Channel channel)
        {
            // Config is null when ProtocolConfig is not an EUROMAP63Config, and
            // Directory.Exists(null) is false, so Connect then fails.
            return Directory.Exists(Config?.ShareFolder);
        }

        protected override bool ReadTags()
        {
            // Empty registers are left out and repeats collapse, so each parameter is requested
            // once even when several tags share it.
            var parameters = IoTags.Select(t => t.Address?.Register).Where(r => !string.IsNullOrEmpty(r)).Distinct().ToList();
            if (parameters.Count == 0)
            {
                return true;
            }
            var request = Path.Combine(Config.ShareFolder, "SESS0000.REQ");
            var response = Path.Combine(Config.ShareFolder, "SESS0000.RSP");
            // A response left from an earlier session is removed first, so the wait below only
            // ends on the machine's answer to this request.
            File.Delete(response);
            // The job file is written before the request that executes it; its report extension
            // comes from DataFileType, so *.DAT gives REPORT0000.DAT, matching the pattern
            // ReadReports searches.
            File.WriteAllText(Path.Combine(Config.ShareFolder, "REPORT0000.JOB"),
                "JOB REPORT0000 RESPONSE \"REPORT0000.RSP\";\r\n" +
                "REPORT REPORT0000 REWRITE \"REPORT0000" + Path.GetExtension(Config.DataFileType) + "\"\r\n" +
                "PARAMETERS " + string.Join(", ", parameters) + ";\r\n");
            File.WriteAllText(request, "00000001 EXECUTE \"REPORT0000.JOB\";\r\n");
            // Checks every 100 ms; on timeout ReadTags returns false and the request file stays in
            // place.
            var until = DateTime.UtcNow.AddMilliseconds(Timeout > 0 ? Timeout : PollRate);
            while (!File.Exists(response))
            {
                if (DateTime.UtcNow > until)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            // ERROR anywhere in the response empties the map, so every tag turns Bad this cycle.
            var failed = File.ReadAllText(response).Contains("ERROR");
            File.Delete(request);
            File.Delete(response);
            var values = failed ? new Dictionary<string, string>() : ReadReports();
            foreach (var tag in IoTags)
            {
                if (tag.Address?.Register != null && values.TryGetValue(tag.Address.Register, out var value))
                {
                    tag.UpdateValue(value, (ushort)DataQuality.Good);
                }
                else
                {
                    tag.UpdateQuality((ushort)DataQuality.Bad);
                }
            }
            return true;
        }

        /// <summary>
        /// 报告文件的参数名 -> 值（末行）；多个文件时较新的文件优先
        /// </summary>
        private Dictionary<string, string> ReadReports()
        {
            var values = new Dictionary<string, string>();
            var files = new DirectoryInfo(Config.ShareFolder).GetFiles(Config.DataFileType, new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive });
            // Oldest first, so a name present in several reports ends with the newest file's
            // value.
            foreach (var file in files.OrderBy(f => f.LastWriteTimeUtc))
            {
                var lines = File.ReadAllLines(file.FullName).Where(l => l.Trim().Length > 0).ToList();
                if (lines.Count < 2)
                {
                    continue;
                }
                var names = lines[0].Split(',');
                var row = lines[lines.Count - 1].Split(',');
                // Only positions present in both lines are paired. Example: header
                // "@ActCntCyc","@ActTimCyc" and last row 1234,12.5 give @ActCntCyc=1234 and
                // @ActTimCyc=12.5.
                for (var i = 0; i < Math.Min(names.Length, row.Length); i++)
                {
                    values[Unquote(names[i])] = Unquote(row[i]);
                }
            }
            return values;
        }

        private static string Unquote(string text)
        {
            return text.Trim().Trim('"');
        }
    }
}
