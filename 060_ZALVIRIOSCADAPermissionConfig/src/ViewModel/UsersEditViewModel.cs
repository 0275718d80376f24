/*
 * View model of the user-picking dialog. LoadModel turns each entry of DicSource into a checkbox
 * row and pre-checks those whose key appears in the semicolon-separated InitString. SaveModel
 * joins the names of the checked rows back into InitString, which the caller reads as the result.
 * SelectAll and InvertSelect act as mutually exclusive switches over the same rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Permission;

namespace ZALVIRIO.SCADA.PermissionConfig.ViewModel
{
	public class UsersEditViewModel : BaseViewModel
	{
		#region Properties
		private ObservableCollection<UserEditViewModel> _collections = new ObservableCollection<UserEditViewModel>();

        protected override bool IsModelMap { get; set; }

        /// <summary>
        /// 选中的用户
        /// </summary>
        public string InitString { get; set; }

		#region public properties

		public ObservableCollection<UserEditViewModel> Collections
		{
			get => _collections;
			set
			{
				if (_collections != value)
				{
					_collections = value;
					OnPropertyChanged(nameof(Collections));
				}
			}
		}
		#endregion

		/// <summary>
		/// 所有用户
		/// </summary>
		public Dictionary<string, UserViewModel> DicSource;

		#region SelectSys
		private bool _selectSys = false;

		/// <summary>
		/// Turning it on clears InvertSelect and checks every row; turning it off leaves the rows
		/// as they are.
		/// </summary>
		public bool SelectAll
		{
			get => _selectSys;
			set
			{
				if (_selectSys != value)
				{
					_selectSys = value;
				}

				if (_selectSys)
				{
					InvertSelect = false;
					SelectAllItem(Collections);
				}

				OnPropertyChanged(nameof(SelectAll));
			}
		}

		#endregion

		#region InvertSelect
		private bool _invertSelect = false;

		public bool InvertSelect
		{
			get => _invertSelect;
			set
			{
				if (_invertSelect != value)
				{
					_invertSelect = value;
				}

				if (_invertSelect)
				{
					// Clearing SelectAll first undoes no checks, since its setter acts only when
					// set to true. Each row is then flipped, e.g. checked a and unchecked b become
					// unchecked a and checked b.
					SelectAll = false;
					this.InvertSelection(Collections);
				}

				OnPropertyChanged(nameof(InvertSelect));
			}
		}

        private void InvertSelection(ObservableCollection<UserEditViewModel> sysModuleCollection)
        {
            foreach (UserEditViewModel sysModule in sysModuleCollection)
            {
                var bChecked = sysModule.Checked;
                sysModule.Checked = !bChecked;
            }
        }

        private void SelectAllItem(ObservableCollection<UserEditViewModel> collections)
        {
            foreach (UserEditViewModel sysModule in collections)
            {
                if (!sysModule.Checked)
                {
                    sysModule.Checked = true;
                }
            }
        }

		#endregion

		#endregion


		#region constructors
		public UsersEditViewModel(Dictionary<string, UserViewModel> dicSource, string initString)
		{
            this.InitString = initString;
            this.DicSource = dicSource;
            this.LoadModel();
        }
        #endregion

        #region override functions
        public sealed override void LoadModel()
        {
            // With no users, no rows are built.
            if (this.DicSource == null || this.DicSource.Count == 0)
            {
                return;
            }

            // Only the whole string is trimmed; "a; b" pre-checks a but not b, since " b" matches
            // no key.
            List<string> initList = this.InitString?.Trim().Split(';').ToList();
            foreach (KeyValuePair<string, UserViewModel> keyValuePair in DicSource)
            {
                UserEditViewModel userEditModule = new UserEditViewModel(keyValuePair.Value);
                userEditModule.LoadModel();
                if (initList!=null && initList.Contains(keyValuePair.Key))
                {
                    userEditModule.Checked = true;
                }

                this._collections.Add(userEditModule);
            }
        }

        public override void SaveModel()
        {
            string selectUsers = string.Empty;
            foreach (var userEditModule in Collections)
            {
                if (userEditModule.Checked)
                {
                    // Row names come from the UserViewModel's Name, while pre-checking matched
                    // dictionary keys.
                    selectUsers += userEditModule.Name + ";";
                }
            }

            // The trailing separator is cut off: checked a and b give "a;b;" and then "a;b"; with
            // nothing checked the result is an empty string.
            this.InitString = string.IsNullOrEmpty(selectUsers) ? selectUsers : selectUsers.Substring(0, selectUsers.Length - 1);
        }
        #endregion
    }
}
