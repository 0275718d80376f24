using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using ZALVIRIO.SCADA.IO.SMT;

namespace ZALVIRIO.SCADA.ElectronToolKit.Cache
{
    /// <summary>
    /// 待上传MES的板数据缓存：每块板一个文件，放在缓存目录（CacheHelper.Create）下按MES设备ID分的子目录中，
    /// 按加入的先后取出，上传成功后删除
    /// </summary>
    public class SMTCacheManager
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        private long _sequence;

        public void Start()
        {
            Directory.CreateDirectory(CacheHelper.CacheDir);
        }

        /// <summary>
        /// Add writes each board at once, so nothing is left to write.
        /// </summary>
        public void Stop()
        {
        }

        public void Add(string deviceId, BaseSMTBoard board)
        {
            var dir = DeviceDir(deviceId);
            Directory.CreateDirectory(dir);
            // Ticks then a sequence number, so the names sort in the order the boards came.
            var fileName = DateTime.Now.Ticks.ToString("D19") + "_" + Interlocked.Increment(ref _sequence).ToString("D9") + ".json";
            File.WriteAllText(Path.Combine(dir, fileName), JsonConvert.SerializeObject(board, typeof(BaseSMTBoard), Settings));
        }

        /// <summary>
        /// The boards of the oldest cache file of the device (empty, and fileName null, when there
        /// is none).
        /// </summary>
        public List<BaseSMTBoard> GetSMTBoards(string deviceId, out string fileName)
        {
            var dir = DeviceDir(deviceId);
            fileName = Directory.Exists(dir) ? Directory.GetFiles(dir, "*.json").Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault() : null;
            if (fileName == null)
            {
                return new List<BaseSMTBoard>();
            }
            var board = JsonConvert.DeserializeObject<BaseSMTBoard>(File.ReadAllText(Path.Combine(dir, fileName)), Settings);
            return new List<BaseSMTBoard> { board };
        }

        public void DeleteCache(string deviceId, string fileName)
        {
            File.Delete(Path.Combine(DeviceDir(deviceId), fileName));
        }

        private static string DeviceDir(string deviceId)
        {
            return Path.Combine(CacheHelper.CacheDir, deviceId);
        }
    }
}
