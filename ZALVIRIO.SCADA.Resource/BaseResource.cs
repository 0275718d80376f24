using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Resource
{
    /// <summary>
    /// 资源基类：资源组和资源项（联系人、邮箱、短信、数据库连接、MES）都由它派生
    /// </summary>
    public class BaseResource : BaseObject
    {
    }
}
