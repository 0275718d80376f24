/*
 * Keeps the cache root for SMT board data as static state shared by the whole process; Create
 * makes the folder before recording it, so if creation throws, CacheDir keeps its previous value.
 */
using System.IO;

namespace ZALVIRIO.SCADA.IO.SMT
{
    /// <summary>
    /// SMT板数据缓存目录
    /// </summary>
    public static class CacheHelper
    {
        /// <summary>
        /// 缓存根目录，Create之前为null
        /// </summary>
        public static string CacheDir { get; private set; }

        /// <summary>
        /// 建立缓存目录（已有时保留），并作为缓存根目录
        /// </summary>
        public static void Create(string dir)
        {
            Directory.CreateDirectory(dir);
            CacheDir = dir;
        }
    }
}
