using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.IOConfig
{
    /// <summary>
    /// 设备配置界面的视图模型基类：构造时即从设备加载
    /// </summary>
    public abstract class IOConfigBaseViewModel : BaseViewModel
    {
        protected IOConfigBaseViewModel(BaseDevice device)
        {
            Device = device;
            Model = device;
            LoadModel();
        }

        /// <summary>
        /// 所配置的设备
        /// </summary>
        public BaseDevice Device { get; set; }
    }
}
