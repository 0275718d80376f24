/*
 * Exposes resource queries to other modules. For now it only collects the items of the MES
 * configuration groups under the server's root group.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Resource
{
    /// <summary>
    /// 资源模块的命令对象：IO 配置的 MES 设备选择按名称取它，列出 MES 资源
    /// </summary>
    public class ResourceCommand : BaseObject, IBaseCommand
    {
        private readonly ResourceServer _server;

        public ResourceCommand(ResourceServer server)
        {
            _server = server;
            Name = "ResourceCommand";
        }

        /// <summary>
        /// MES配置组中的全部资源
        /// </summary>
        public List<IBaseObject> GetMesResource()
        {
            // Only direct children of the root that are MesConfigGroup are searched, and their
            // items are merged into one new list.
            return _server.RootGroup.ResourceGroups.OfType<MesConfigGroup>().SelectMany(g => g.GetValues()).ToList();
        }
    }
}
