/*
 * Both methods have empty bodies, so calling them in any order or count has no effect.
 */
namespace ZALVIRIO.SCADA.Common.Helper
{
    /// <summary>
    /// 读入配置（如从文件反序列化工程对象）前后成对调用 Register 与 UnRegister；本程序中没有读取这一标记的代码，调用不做任何事
    /// </summary>
    public static class ThreadRegisterManager
    {
        public static void Register()
        {
        }

        public static void UnRegister()
        {
        }
    }
}
