/*
 * Command object of the redundancy module; its constructor only sets the name RDDCCommand.
 */
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.RDDC
{
    /// <summary>
    /// 冗余模块的命令对象
    /// </summary>
    public class RDDCCommand : BaseObject, IBaseCommand
    {
        public RDDCCommand()
        {
            Name = "RDDCCommand";
        }
    }
}
