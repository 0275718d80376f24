/*
 * Returns a fresh random Guid from Guid.NewGuid on each call.
 */
using System;

namespace ZALVIRIO.SCADA.Common.Helper
{
    /// <summary>
    /// 唯一标识生成
    /// </summary>
    public static class GenerateUid
    {
        public static Guid GenerateGuid()
        {
            return Guid.NewGuid();
        }
    }
}
