/*
 * Holds one entry of the project list: a display Name and the project folder in FilePath. Each
 * property raises a change notification only when its value actually changes.
 */
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    public class ProInfo : BaseViewModel
    {
        private string _name;
        private string _filePath;
        public string FilePath
        {
            get { return _filePath; }
            set { if (_filePath != value) { _filePath = value; OnPropertyChanged("FilePath"); } }
        }
        public override string Name
        {
            get { return _name; }
            set { if (_name != value) { _name = value; OnPropertyChanged("Name"); } }
        }

        /// <summary>
        /// No load or save step; both values are set directly by whoever creates the entry.
        /// </summary>
        public override void LoadModel()
        {
        }
        public override void SaveModel()
        {
        }
    }
}
