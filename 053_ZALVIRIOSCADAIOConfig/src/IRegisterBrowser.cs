/*
 * Declares a contract that is initialised from a tag view model and a string, then exposes string
 * properties and builds window settings.
 */
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.IOCore.Tag;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;

namespace ZALVIRIO.SCADA.IOConfig
{
    public interface IRegisterBrowser
    {
        bool Init(IOTagViewModel param,string str);
        string Result { get; set; }

        string AccessLeveL { get; set; }
        MellariaWindowSetting CreateWindowSetting();
        string ErrorMessage { get; set; }
    }
}
