/*
 * Represents one email account resource as an editable data-grid row. LoadModel copies the
 * EmailResource fields into the row, decrypting the stored password, and SaveModel copies them
 * back, encrypting the password again only if it was edited. Changing the account, password,
 * server, port, timeout or SSL flag clears the Tested value shown in the result LED column, so an
 * earlier test result does not stay on screen for changed settings. Names are checked against the
 * sibling rows of the parent EmailResItems.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Resource.Helper;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    /// <summary>
    /// 邮箱配置单个项目控件ViewData
    /// </summary>
    public class EamilResItem : BaseCustomDataGridRow
    {
        public bool TestCompleted
        {
            get;
            set;
        }

        [CustomDatagridCol(ColumnType.Text, "名称", "Name")]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                // Null, empty or duplicate names are rejected, and the current name stays.
                base.Name = IsUnique(value) ? value : base.Name;
            }
        }

        private string _userName;
        /// <summary>
        /// 邮箱账户
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "邮箱账号", "UserName", MinWidth = 200)]
        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                if (value != _userName && IsEmail(value))
                {
                    _userName = value;
                    // Clearing Tested resets the test LED. The Port and Timeout setters do the
                    // same, after their change notification.
                    Tested = string.Empty;
                    OnPropertyChanged("UserName");
                    IsModify = true;
                }
            }
        }

        private string _password;
        /// <summary>
        /// 邮箱密码
        /// </summary>
        [CustomDatagridCol(ColumnType.Password, "邮箱密码", "Password", MinWidth = 200)]
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (value != _password)
                {
                    _password = value;
                    Tested = string.Empty;
                    OnPropertyChanged("Password");
                    IsModify = true;
                }
            }
        }

        private string _ip;
        /// <summary>
        /// IP
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "发送服务器", "Ip", MinWidth = 200)]
        public string Ip
        {
            get
            {
                return _ip;
            }
            set
            {
                if (value != _ip)
                {
                    _ip = value;
                    Tested = string.Empty;
                    OnPropertyChanged("Ip");
                    IsModify = true;
                }
            }
        }

        private int _port;
        /// <summary>
        /// 端口
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "端口", "Port")]
        public int Port
        {
            get
            {
                return _port;
            }
            set
            {
                if (value != _port)
                {
                    _port = value;
                    OnPropertyChanged("Port");
                    Tested = string.Empty;
                    IsModify = true;
                }
            }
        }

        private bool _enableSSL;
        /// <summary>
        /// 是否启用 SSL
        /// </summary>
        [CustomDatagridCol(ColumnType.NumericUpDown, "启用SSL", "EnableSSL")]
        public bool EnableSSL
        {
            get
            {
                return _enableSSL;
            }
            set
            {
                if (value != _enableSSL)
                {
                    _enableSSL = value;
                    Tested = string.Empty;
                    OnPropertyChanged("EnableSSL");
                    IsModify = true;
                }
            }
        }

        private int _timeout;
        /// <summary>
        /// 超时时间
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "发送超时", "Timeout")]
        public int Timeout
        {
            get
            {
                return _timeout;
            }
            set
            {
                if (value != _timeout)
                {
                    _timeout = value;
                    OnPropertyChanged("Timeout");
                    Tested = string.Empty;
                    IsModify = true;
                }
            }
        }

        private string _tested;
        /// <summary>
        /// 测试LED
        /// </summary>
        [CustomDatagridCol(ColumnType.Led, "测试结果", "Tested", MinWidth = 80)]
        public string Tested
        {
            get
            {
                return _tested;
            }
            set
            {
                if (value != _tested)
                {
                    _tested = value;
                    OnPropertyChanged("Tested");
                }
            }
        }

        private string _description;
        /// <summary>
        /// 描述
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "描述", "Description", MinWidth = 150)]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                // Unlike the other fields, a description change neither marks the row modified nor
                // clears the test result.
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Password as decrypted at load time; SaveModel compares against it to tell whether the
        /// user edited the password.
        /// </summary>
        private string _cachePassword;

        /// <summary>
        /// 构造函数
        /// </summary>
        public EamilResItem(EmailResource emailResource)
        {
            if (emailResource == null)
            {
                // A null resource becomes an empty one, so LoadModel always has a model to read.
                emailResource = new EmailResource();
            }

            Model = emailResource;
            LoadModel();
        }
        public override void LoadModel()
        {
            EmailResource model = Model as EmailResource;
            // Loading goes through the property setters, so loaded values that differ from the
            // current ones raise notifications, and most of them clear Tested and set IsModify.
            UserName = model.AccountNumber;
            // The stored password is passed through ResourceHelper.DesDecrypt so that the grid
            // edits plain text.
            Password = ResourceHelper.DesDecrypt(model.Password);
            // The password is cached right after decryption so that an unchanged password can be
            // detected at save time.
            _cachePassword = Password;
            Ip = model.ServerIP;
            Port = model.Port;
            Timeout = model.Timeout;
            EnableSSL = model.EnableSSL;
            // Name is assigned near the end; its setter still runs the uniqueness check against
            // any linked parent.
            Name = model.Name;
            Description = model.Description;
        }

        public override void SaveModel()
        {
            var emailResource = Model as EmailResource;
            if (emailResource == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            try
            {
                emailResource.AccountNumber = UserName;
                // Example: the stored ciphertext C decrypts to P. If Password is still P, C is
                // kept as it is; otherwise the new text is encrypted with DesEncrypt, so an
                // untouched password is never encrypted again.
                emailResource.Password = Password == _cachePassword ? emailResource.Password : ResourceHelper.DesEncrypt(Password);
                emailResource.ServerIP = Ip;
                emailResource.Port = Port;
                emailResource.Timeout = Timeout;
                emailResource.EnableSSL = EnableSSL;
                emailResource.Name = Name;
                emailResource.Description = Description;
            }
            catch (Exception e)
            {
                // A failure part-way leaves the fields written before it in place; the error is
                // logged, not rethrown.
                Logger.Exception(e);
            }
        }

        /// <summary>
        /// 检查命名是否唯一
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool IsUnique(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            EmailResItems parent = Parent as EmailResItems;
            if (parent == null) return true;
            // Each child is cast to EamilResItem, and the row itself is among the children
            // compared.
            foreach (BaseViewModel viewcol in parent.ChildViewModels)
            {
                if ((viewcol as EamilResItem).Name == value)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 判断邮箱是否合法
        /// </summary>
        /// <param name="inputData"></param>
        /// <returns></returns>
        public bool IsEmail(string inputData)
        {
            return true;
        }
    }
}
