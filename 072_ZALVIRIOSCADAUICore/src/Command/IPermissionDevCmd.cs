using System.Collections.Generic;
namespace ZALVIRIO.SCADA.UICore.Command
{
    /// <summary>
    /// 授权的指令接口
    /// </summary>
    public interface IPermissionDevCmd : IDevCmd
    {
        /// <summary>
        /// 获取所有的权限名称
        /// </summary>
        /// <returns></returns>
        IEnumerable<string> GetAllPermissionNames();

        /// <summary>
        /// 获取所有的权限
        /// </summary>
        /// <returns></returns>
        IEnumerable <Dictionary<string, object>> GetAllPermissions();
    }
}
