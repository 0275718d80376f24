/*
 * Represents one gateway user as a child of GatewayUserManageViewModel, exposing the name,
 * password fields, level and permissions for binding and passing changes to the parent, which
 * makes the remote calls. The permission commands either open a multi-select window built from the
 * parent's permission names or clear the list, then ask the parent to push the new list and reload
 * all users. The level is held twice: as the string UserLevel and as an index into UserLevelDic.
 * Setting UserLevelIndex sends the change and commits only on success. A handler on UserLevel
 * notifications asks the parent to reload when the string and the index disagree.
 */
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.GatewayConfig.Helper;
using ZALVIRIO.SCADA.GatewayConfig.View;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Markup;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    public class GatewayUserViewModel : BaseViewModel
    {
        /// <summary>
        /// The numeric values of Normal and Administrator match the keys of _userLevelDic; Default
        /// (0) has no entry there.
        /// </summary>
        public enum Level
        {
            Default = 0,

            Normal = 1,

            Administrator = 2
        }

        protected override bool IsModelMap { get; set; }

        public GatewayUserManageViewModel GatewayUserManageViewModel
        {
            get
            {
                // This is null when the user is not a child of a GatewayUserManageViewModel.
                // DeletePermissions then does nothing, and UpdateUserLevel reports failure.
                return this.Parent as GatewayUserManageViewModel;
            }
        }

        public UICommand ChoosePermissionsUiCommand
        {
            get;
            set;
        }
        public UICommand DeletePermissionsUiCommand
        {
            get;
            set;
        }

        private string _userName;

        [DisplayName("用户名")]
        public override string Name
        {
            get
            {
                return this._userName;
            }
            set
            {
                if (value != this._userName)
                {
                    this._userName = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        private string _password;

        [DisplayName("密码")]
        public string Password
        {
            get
            {
                return this._password;
            }
            set
            {
                if (value != this._password)
                {
                    this._password = value;
                    this.OnPropertyChanged("Password");
                }
            }
        }

        private string _newPassword;

        [DisplayName("新密码")]
        public string NewPassword
        {
            get
            {
                return this._newPassword;
            }
            set
            {
                if (value != this._newPassword)
                {
                    this._newPassword = value;
                    this.OnPropertyChanged("NewPassword");
                }
            }
        }

        private string _newPasswordRepeat;

        [DisplayName("重复新密码")]
        public string NewPasswordRepeat
        {
            get
            {
                return this._newPasswordRepeat;
            }
            set
            {
                if (value != this._newPasswordRepeat)
                {
                    this._newPasswordRepeat = value;
                    this.OnPropertyChanged("NewPasswordRepeat");
                }
            }
        }

        private string _userLevel;

        public string UserLevel
        {
            get
            {
                return this._userLevel;
            }
            set
            {
                if (value != this._userLevel)
                {
                    // The first assignment of a new value is read as a numeric level from the
                    // gateway. For example, "2" stores "Administrator" and index 2 directly, with
                    // no remote call. A value that is not a key of UserLevelDic, such as "0",
                    // throws.
                    if (_firstLoad)
                    {
                        this._userLevel = this.UserLevelDic[Convert.ToInt32(value)];
                        this._userLevelIndex = Convert.ToInt32(value);
                        _firstLoad = false;
                    }
                    else
                    {
                        // Later assignments store the text as given, with no lookup and no change
                        // to the index.
                        this._userLevel = value;
                    }
                        
                }
                // This notification is raised even when the value did not change, so every
                // assignment counts toward the _onoff toggling in
                // GatewayUserViewModel_PropertyChanged.
                this.OnPropertyChanged("UserLevel");
            }
        }

        /// <summary>
        /// Maps permission identifiers to the display text used by AllPermissionsName; identifiers
        /// not in this dictionary are shown unchanged.
        /// </summary>
        private Dictionary<string, string> _switchDictionary = new Dictionary<string, string>()
        {
            { "_GatewayService_UpLoadProject", "允许上传工程" },
            { "_GatewayService_StopRunner", "允许停止工程" },
            { "_GatewayService_RestartRunner", "允许重启工程" },
        };

        public string AllPermissionsName
        {
            get
            {
                // For example, the list ["_GatewayService_StopRunner", "X"] becomes the mapped
                // text for the first entry, then ";X". A null or empty list gives "".
                var temp = SetDisplayName(Permissions);
                if (temp?.Count > 0)
                {
                    return String.Join(";", temp);
                }
                else
                {
                    return "";
                }
            }
            // The setter discards its value. The text is always derived from Permissions, whose
            // setter raises this property's notification.
            set
            {
            }
        }
        /// <summary>
        /// This flag flips on each UserLevel notification. Because it starts true, the handler acts
        /// only on the second notification, the fourth, and so on.
        /// </summary>
        private bool _onoff = true;
        private bool _success;
        /// <summary>
        /// Stays true until the first UserLevel assignment with a new value, which is then read as
        /// a numeric level.
        /// </summary>
        private bool _firstLoad = true;
        private int _userLevelIndex;

        public int UserLevelIndex
        {
            get { return _userLevelIndex; }
            set
            {
                if (value != _userLevelIndex)
                {
                    // The index commits only when the gateway reports success. The notification is
                    // raised either way, so a bound selector re-reads the old index after a
                    // failure. An index absent from UserLevelDic throws before any remote call.
                    _success = UpdateUserLevel(UserLevelDic[value]);
                    if (_success)
                    {
                        _userLevelIndex = value;
                    }
                    OnPropertyChanged(nameof(UserLevelIndex));
                }
            }
        }

        private Dictionary<int, string> _userLevelDic = new Dictionary<int, string>()
        {
            { 1 , "Normal"},
            { 2 , "Administrator" },
        };

        public Dictionary<int, string> UserLevelDic
        {
            get { return _userLevelDic; }
            set
            {
                if (value != _userLevelDic)
                {
                    _userLevelDic = value;
                    OnPropertyChanged(nameof(UserLevelDic));
                }
            }
        }

        private List<string> _permissions = new List<string>();
        public List<string> Permissions
        {
            get
            {
                return this._permissions;
            }
            set
            {
                // This is a reference comparison, so assigning the same list instance after
                // editing it in place raises no notification.
                if (value != this._permissions)
                {
                    this._permissions = value;
                    this.OnPropertyChanged("Permissions");
                    this.OnPropertyChanged("AllPermissionsName");
                }
            }
        }

        public GatewayUserViewModel()
        {
            // Subscribing to its own notifications lets UserLevel changes reach the reload check
            // in the handler below.
            this.PropertyChanged += GatewayUserViewModel_PropertyChanged;
            this.ChoosePermissionsUiCommand = new UICommand(new DelegateCommand(this.ChoosePermissions));
            this.DeletePermissionsUiCommand = new UICommand(new DelegateCommand(this.DeletePermissions));
        }

        private void GatewayUserViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e?.PropertyName != "UserLevel")
            {
                return;
            }

            _onoff = !_onoff;

            if (!_onoff)
            {
                return;
            }

            // On the notifications it acts on, the handler compares the level text with the
            // dictionary text for the current index. A mismatch, such as "Normal" against index
            // 2's "Administrator", makes the parent reload all users from the gateway. If the
            // index is still 0 here, the lookup throws.
            if (this.UserLevel != this.UserLevelDic[this.UserLevelIndex])
            {
                this.GatewayUserManageViewModel.ReloadUser();

            }
        }

        private List<string> SetDisplayName(List<string> list)
        {
            // Returns null rather than an empty list; AllPermissionsName turns either case into
            // "".
            if (list == null || list.Count == 0)
                return null;
            List<string> result = new List<string>();
            foreach (var item in list)
            {
                result.Add(SwitchName(item));
            }
            return result;
        }

        private string SwitchName(string name)
        {
            // Null or empty entries become empty strings, which leaves gaps such as "a;;b" in the
            // joined text.
            if (string.IsNullOrEmpty(name))
                return string.Empty;
            if (_switchDictionary.ContainsKey(name))
            {
                return _switchDictionary[name];
            }
            return name;
        }

        public object ChoosePermissions(params object[] parameters)
        {
            try
            {
                // Each permission name the parent offers becomes a selection entry, pre-selected
                // when this user already holds that name. Without a parent, the list is null.
                var allpermission = GatewayUserManageViewModel?.Permissions.Select(t => new PermissionSelectModel { Name = t,IsSelected = this.Permissions.Any(p => p == t) }).ToList();

                var b = new MulSelector();
                b.DisplayMemberPath = "DisplayName";
                b.ItemsSource = allpermission;
                var result = ScadaWorkbenchManager.ShowWindow(new MellariaWindowSetting
                {
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    Title = "选择权限",
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Content = b,
                });

                // The change applies only on a true dialog result. The selected names replace
                // Permissions, and the parent sends them to the gateway and reloads all users.
                if(result == true)
                {
                    this.Permissions = allpermission.Where(t => t.IsSelected).Select(t => t.Name).ToList();
                    this.GatewayUserManageViewModel?.UpdateUserPermission(this);
                }
            }
            catch (Exception exc)
            {

                // Failures are logged and shown here instead of reaching the command, including
                // the null selection list when there is no parent.
                Logger.Exception(exc);
                ScadaWorkbenchManager.ShowException(exc);
            }

            return null;
        }

        public object DeletePermissions(params object[] parameters)
        {
            // This removes every permission of the user, not a single one: the parent sends an
            // empty list and reloads.
            this.GatewayUserManageViewModel?.ClearUserPermission(this);
         
            return null;
        }

        private bool UpdateUserLevel(string updateLevel)
        {
            // A missing parent or a null reply yields false, which leaves UserLevelIndex
            // unchanged.
            var result = GatewayUserManageViewModel?.UpdateLevel(this, updateLevel);

            if (result == null)
                return false;

            return result.IsSuccess;
        }

        public override void LoadModel()
        {
            
        }

        public override void SaveModel()
        {
           
        }
    }
}
