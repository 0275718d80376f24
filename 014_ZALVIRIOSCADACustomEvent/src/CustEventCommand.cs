/*
 * Exposes script commands that fire a custom event by full name. The name is looked up in the
 * server host's project object table, and the object found is cast to CustomEventItem, whose
 * Trigger then receives the argument string. The object overload first serializes its argument to
 * JSON and then goes through the same lookup.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Event;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Script;




namespace ZALVIRIO.SCADA.CustomEvent
{
    /// <summary>
    /// 自定义事件命令类
    /// </summary>
    public class CustEventCommand : BaseObject, IBaseCommand
    {
        /// <summary>
        /// 自定义事件服务
        /// </summary>
        private readonly CustomEventServer _server;

        /// <summary>
        ///   构造函数
        /// </summary>
        public CustEventCommand(CustomEventServer server, string name = "CustEventCommand")
        {
            _server = server;
            Name = name;
        }

        #region implement interface IBaseCommand
    

        [Script(VisibleLevel.Over, "触发自定义事件", "fullName：脚本的全路径名（string），args：要传递的JSON字符串参数（string）",
            "返回：是否成功（bool）")]
        public bool CustomEventTrigger(string fullName, string args = null)
        {
            // A missing name returns false instead of throwing, so scripts can branch on the
            // result.
            if (!ServerHostManager.GetServerHost().Project.Objects.ContainsKey(fullName))
            {
                return false;
            }
            var obj = ServerHostManager.GetServerHost().Project.Objects[fullName] as CustomEventItem;
            // Objects that exist under the name but are not CustomEventItem, such as groups, also
            // give false.
            if (obj == null)
            {
                return false;
            }
            obj.Trigger(args);
            // True only means the item was found; Trigger itself may return early without raising
            // anything when no project is loaded.
            return true;
        }

        [Script(VisibleLevel.Over, "触发自定义事件", "fullName：脚本的全路径名（string），args：要传递的对象参数（string）",
            "返回：是否成功（bool）")]
        public bool CustomEventTriggerObj(string fullName, object obj)
        {
            var strJson = JsonHelper.TransferObjectJsonSerialize(obj, true);
            return CustomEventTrigger(fullName, strJson);
        }
        #endregion
    }
}
