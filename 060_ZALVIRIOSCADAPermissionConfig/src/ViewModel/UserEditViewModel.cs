/*
 * Checkbox row for one user in the user-picking dialog: it copies the user row's name on load and
 * carries a Checked flag, while SaveModel writes nothing back.
 */
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.PermissionConfig.ViewModel
{
	public class UserEditViewModel : BaseViewModel
	{
		#region Properties
		private UserViewModel _userItemViewModel;
		#region Checked

		private bool _checked;

        protected override bool IsModelMap { get; set; }
        public bool Checked
		{
			get => _checked;
			set
			{
				if (_checked != value)
				{
					_checked = value;
				}
				// PropertyChanged is raised on every set, even when the value is unchanged.
				OnPropertyChanged(nameof(Checked));
			}
		}
		#endregion

		public override string Name { get; set; }
		#endregion

		#region constructors
		public UserEditViewModel(UserViewModel userViewModel)
		{
            this._userItemViewModel = userViewModel;
            this.LoadModel();
        }
        #endregion

        #region override functions
        public override void LoadModel()
        {
            this.Name = this._userItemViewModel.Name;
        }

        public override void SaveModel()
        {
        }
		#endregion

	}
}
