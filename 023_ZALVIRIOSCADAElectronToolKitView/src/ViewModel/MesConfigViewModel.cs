using ZALVIRIO.SCADA.ElectronToolKit;
using System.Xml.Linq;

namespace ZALVIRIO.SCADA.ElectronToolKitView.ViewModel
{
    /// <summary>
    /// Mes连接配置
    /// </summary>
    public class MesConfigViewModel : ElectronToolKit.ViewModel.MesConfigViewModel
    {
        /// <summary>
        /// All behaviour comes from the base ElectronToolKit view model.
        /// </summary>
        public MesConfigViewModel(ElectronToolKitServer electronToolKitServer) : base(electronToolKitServer)
        {

        }

        protected override XElement XML { get; set; }
    }
}
