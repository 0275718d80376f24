/*
 * Manages one gateway's user list by calling named remote methods on an IGatewayChannel, sending
 * the session token resolved in the constructor as the first argument of each user call. The list
 * loads lazily the first time IsSelected turns true. ReloadUser fetches all permission names and
 * user records on the calling thread, then rebuilds the child GatewayUserViewModels through the
 * Dispatcher, which must be assigned before the first load. Adding or deleting reloads only on
 * success, while every permission update reloads regardless of the result. GatewayUserViewModel
 * children call back into this class for all their remote operations.
 */
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using ZALVIRIO.SCADA.GatewayConfig.Helper;
using ZALVIRIO.SCADA.IOCore.Command;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    public class GatewayUserManageViewModel : BaseCollectionViewModel<BaseViewModel>, IDisposable
    {
        protected override bool IsModelMap { get; set; }
        internal IGatewayChannel Channel { get; set; }
        internal Dispatcher Dispatcher { get; set; }
        public string TokenId { get; set; } = "";
        /// <summary>
        /// This flag becomes true only inside ReloadUser's Dispatcher callback, once a non-null
        /// user list arrives. While it stays false, each switch of IsSelected to true starts
        /// another load.
        /// </summary>
        private bool UserIsLoaded = false;

        private bool _IsSelected = false;
        public bool IsSelected
        {
            get
            {
                return this._IsSelected;
            }
            set
            {
                if (value != this._IsSelected)
                {
                    this._IsSelected = value;
                    this.OnPropertyChanged("IsSelected");

                    // On the first selection this fetches the users. Later selections reuse the
                    // loaded list until an operation calls ReloadUser directly.
                    if (!UserIsLoaded && IsSelected)
                    {
                        ReloadUser();
                    }
                }
            }
        }

        /// <summary>
        /// Holds all permission names the gateway offers and is replaced on each reload.
        /// GatewayUserViewModel.ChoosePermissions builds its selectable list from it.
        /// </summary>
        public List<string> Permissions = new List<string>();

        public GatewayUserManageViewModel(IGatewayChannel channel)
        {
            this.Channel = channel;
            // The token is resolved once from the channel's session id; it is not refreshed when
            // the channel's session changes later.
            TokenId = TokenHelper.GetToken(channel.SessionId);
        }

        public void ReloadUser()
        {
            // Both remote calls return their results synchronously before the UI update, so the
            // caller waits for them. When the load is triggered from IsSelected, that caller is
            // whichever thread set the property.
            var temp = Channel.ExecRemoteMethod<List<string>>("GetAllPermissionNames", null, null, 5000);
            this.Permissions = temp;
            var user = this.Channel.ExecRemoteMethod<List<GatewayUserViewModel>>("GetUserInfos", new object[] { this.TokenId }, null, 5000);
            // Invoke runs the rebuild on the dispatcher's thread and waits for it to finish. If
            // Dispatcher has not been assigned, this line throws NullReferenceException.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if(base.ChildViewModels.Count > 0)
                {
                    base.ClearChilds();
                }

                // The children are cleared before this check, so a null reply leaves an empty list
                // and UserIsLoaded false, and the next selection retries.
                if(user == null)
                {
                    return;
                }

                foreach (GatewayUserViewModel viewModel in user)
                {
                    base.AddChild(viewModel);
                }

                UserIsLoaded = true;
            }));
        }

        private GatewayUserViewModel _selectedViewModel = null;

        public GatewayUserViewModel SelectedViewModel
        {
            get
            {
                return this._selectedViewModel;
            }
            set
            {
                if (value != this._selectedViewModel)
                {
                    this._selectedViewModel = value;
                    this.OnPropertyChanged("SelectedViewModel");
                }
            }
        }

        public void DeleteUser(GatewayUserViewModel user)
        {
            var result = this.Channel.ExecRemoteMethod<InvokeResult>("DeleteUser", new object[] { TokenId, user.Name }, null, 5000);
            // The list reloads only after a successful delete; a failed delete shows no message.
            if (result.IsSuccess)
            {
                ReloadUser();
            }
        }

        public InvokeResult UpdateLevel(GatewayUserViewModel user, string updateLevel)
        {
            // An empty level is rejected locally with IsSuccess false and no remote call, so
            // GatewayUserViewModel keeps its previous level index.
            if (string.IsNullOrEmpty(updateLevel))
            {
                return new InvokeResult
                {
                    IsSuccess = false,
                };
            }

            var result = this.Channel.ExecRemoteMethod<InvokeResult>("UpdateUserLevel", new object[] {
                TokenId,
                user.Name,
                updateLevel
            }, null, 5000);

            return result;
        }

        public void AddUser(GatewayUserViewModel user)
        {
            var result = this.Channel.ExecRemoteMethod<InvokeResult>(
                "AddUser", new object[] { TokenId, user.Name, user.Password,"" }, null,5000);

            // A null reply counts as failure. The message then shows the fixed failure text with
            // nothing appended, because concatenating null adds no characters.
            if (result?.IsSuccess == true)
            {
                ReloadUser();
            }

            else
            {
                ScadaWorkbenchManager.ShowMessage("用户添加失败\r\n" + result?.Message);
            }

        }

        public void ClearUserPermission(GatewayUserViewModel user)
        {
            // Assigning a new empty list, rather than clearing the existing one, gives the user's
            // setter a different reference, so it raises its Permissions and AllPermissionsName
            // notifications.
            user.Permissions = new List<string>();
            UpdateUserPermission(user);
        }

        public void UpdateUserPermission(GatewayUserViewModel user)
        {
            // The remote result is ignored. The reload that follows runs either way, so the list
            // shows whatever the gateway returns after the attempt.
            this.Channel.ExecRemoteMethod<InvokeResult>("UpdateUserInfos", new object[]{
                this.TokenId,
                user.Name,
                user.Permissions
            }, null, 5000);
            this.ReloadUser();
        }

        public void ResetUser(GatewayUserViewModel user,string newPassword)
        {
            var result = this.Channel.ExecRemoteMethod<InvokeResult>("ResetPassword", new object[] {
                TokenId,
                user.Name,
                newPassword
            }, null, 5000);
            // Only success is reported. A failed reset is silent, and this method never reloads
            // the list.
            if(result.IsSuccess)
            {
                ScadaWorkbenchManager.ShowMessage("用户密码重置成功");
            }
            
        }

        public void Dispose()
        {
           
        }

        public override void LoadModel()
        {
            
        }

        public override void SaveModel()
        {
            
        }
    }
}
