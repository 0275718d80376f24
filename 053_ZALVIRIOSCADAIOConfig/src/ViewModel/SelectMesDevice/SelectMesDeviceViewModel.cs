/*
 * Grid-row view model for a list of MES devices to pick from. It has four string properties, and
 * each one raises a change notification only when its value actually changes. Attributes mark
 * every column as non-editable and give its header text and binding path. Each row keeps a
 * reference to the parent list view model passed to its constructor.
 */
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel.SelectMesDevice
{
    public class SelectMesDeviceViewModel : BaseCustomDataGridRow
    {
        private string deviceName;

        /// <summary>
        /// 名字
        /// </summary>
        [CustomDatagridCol(ColumnType.NoEdit, "名称", "DeviceName", LanguageSourceKey = "Name")]
        public string DeviceName
        {
            get
            {
                return deviceName;
            }

            set
            {
                // Comparing first skips the notification on redundant sets, so bound cells do not
                // refresh for nothing; every setter here follows this pattern.
                if (deviceName != value)
                {
                    deviceName = value;
                    OnPropertyChanged("DeviceName");
                }
            }
        }
        private string _AssetCode;

        /// <summary>
        /// Unlike the other columns, this one sets no LanguageSourceKey and gives a minimum width
        /// of 200.
        /// </summary>
        [CustomDatagridCol(ColumnType.NoEdit, "资产编码", "Code", MinWidth = 200)]
        public string Code
        {
            get { return _AssetCode; }
            set
            {
                if (_AssetCode != value)
                {
                    _AssetCode = value;
                    OnPropertyChanged("Code");
                }
            }
        }
        private string _MesModecode;
        [CustomDatagridCol(ColumnType.NoEdit, "设备类型", "EquipModelCode", LanguageSourceKey = "DeviceType")]
        public string EquipModelCode
        {
            get { return _MesModecode; }
            set
            {
                if (_MesModecode != value)
                {
                    _MesModecode = value;
                    OnPropertyChanged("EquipModelCode");
                }
            }
        }

        private string _description;
        [CustomDatagridCol(ColumnType.NoEdit, "描述", "Description", LanguageSourceKey = "Description")]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }
        /// <summary>
        /// Plain auto-property override, so the flag starts false until something sets it.
        /// </summary>
        protected override bool IsModelMap { get; set; }
        #region Constructors

        /// <summary>
        /// The parent is stored once here and never reassigned afterwards.
        /// </summary>
        public SelectMesDeviceViewModel( SelectMesDevicesViewModel parent )
        {
            _selectEventArgsViewModel = parent;
        }
        #endregion
        #region properties       
        private SelectMesDevicesViewModel _selectEventArgsViewModel { get; set; }
        #endregion
    }
}
