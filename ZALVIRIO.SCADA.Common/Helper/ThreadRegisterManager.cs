using System;

namespace ZALVIRIO.SCADA.Common.Helper
{
    /// <summary>
    /// 标记当前线程正在读入配置（如从文件反序列化工程对象）；Register 与 UnRegister 成对调用
    /// </summary>
    public static class ThreadRegisterManager
    {
        [ThreadStatic]
        private static int _count;

        public static void Register()
        {
            _count++;
        }

        public static void UnRegister()
        {
            if (_count > 0)
            {
                _count--;
            }
        }
    }
}
