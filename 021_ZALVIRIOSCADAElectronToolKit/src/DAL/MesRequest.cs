/*
 * Shapes the JSON exchanged with MES. A request names a controller and a method, carries its
 * arguments as a list of objects, and holds a context with the organisation id and the ticket. A
 * response returns the success flag, a message, the context and a typed result. On a new request,
 * Parameters and Context start non-null.
 */
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.ElectronToolKit.DAL
{
    /// <summary>
    /// MES请求：ApiType为控制器，Method为方法，每个参数是只有一个属性的对象
    /// </summary>
    public class MesRequest
    {
        public string ApiType { get; set; }

        public string Method { get; set; }

        public List<object> Parameters { get; set; } = new List<object>();

        public MesResponseContext Context { get; set; } = new MesResponseContext();
    }

    /// <summary>
    /// 请求和应答的上下文：组织和登录得到的Ticket
    /// </summary>
    public class MesResponseContext
    {
        public int InvOrgId { get; set; }

        public string Ticket { get; set; }
    }

    /// <summary>
    /// MES应答；Success为false时Message为错误信息（Ticket过期时为"Ticket无效"）
    /// </summary>
    public class MesResponse<T>
    {
        public bool Success { get; set; }

        public string Message { get; set; }

        public MesResponseContext Context { get; set; }

        public T Result { get; set; }
    }
}
