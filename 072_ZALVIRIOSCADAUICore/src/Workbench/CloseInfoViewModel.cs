/*
 * Holds the closeInfo list that CloseAllBut hands to SystemSaveView. It raises a CloseInfos change
 * only when a different collection instance is assigned.
 */
using System.Collections.ObjectModel;
using ZALVIRIO.SCADA.UICommon;

namespace ZALVIRIO.SCADA.UICore.Workbench
{
	public class CloseInfoViewModel: NotifyPropertyChanged
	{
        private ObservableCollection<closeInfo> _closeInfos = new ObservableCollection<closeInfo>();
        public ObservableCollection<closeInfo> CloseInfos
		{
			get { return _closeInfos; }
			set
			{
				if (_closeInfos != value)
				{
					_closeInfos = value;
					OnPropertyChanged("CloseInfos");
				}
			}
		}
    }
}
