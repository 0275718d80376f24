/*
 * Bindable pair of a permission name and a selection flag; only IsSelected raises change
 * notification, so later changes to Name are not announced, and DisplayName always mirrors Name.
 */
using ZALVIRIO.SCADA.UICommon;

namespace ZALVIRIO.SCADA.GatewayConfig
{
    /// <summary>
    /// 权限选择项：权限名及是否选中
    /// </summary>
    public class PermissionSelectModel : NotifyPropertyChanged
    {
        private bool _isSelected;

        public string Name { get; set; }

        public string DisplayName => Name;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}
