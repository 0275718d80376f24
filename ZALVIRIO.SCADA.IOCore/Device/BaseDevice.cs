using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.IOCore.Error;
using ZALVIRIO.SCADA.IOCore.Tag;

namespace ZALVIRIO.SCADA.IOCore.Device
{
    /// <summary>
    /// 设备基类：设备的变量在IoTags中
    /// </summary>
    public abstract class BaseDevice : BaseObjCollection<IIOTag>
    {
        protected BaseDevice()
        {
            IoTags = new ObjectCollection<BaseDevice, IIOTag>(this);
        }

        /// <summary>
        /// 设备编码（资产编码），MES按它找设备
        /// </summary>
        public string AssetsCode { get; set; }

        /// <summary>
        /// MES设备型号
        /// </summary>
        public string MesModel { get; set; }

        /// <summary>
        /// MES设备名称
        /// </summary>
        public string MesDeviceName { get; set; }

        public ObjectCollection<BaseDevice, IIOTag> IoTags { get; set; }

        /// <summary>
        /// 下载任务到设备（键为任务字段名），timeout为毫秒；支持任务下载的设备重写，其余设备返回失败
        /// </summary>
        public virtual InvokeResult LoadTask(Dictionary<string, object> task, int timeout)
        {
            return new InvokeResult { IsSuccess = false, ErrorCode = ErrorCode.Falt, Message = "设备不支持下载任务" };
        }

        public override IIOTag this[string name]
        {
            get { return IoTags[name]; }
        }

        public override List<string> GetKeys()
        {
            return IoTags.Keys;
        }

        public override List<IIOTag> GetValues()
        {
            return IoTags.Values;
        }

        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            return IoTags[name] == null;
        }
    }
}
