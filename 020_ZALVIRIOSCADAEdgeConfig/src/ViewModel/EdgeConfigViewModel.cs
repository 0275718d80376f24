/*
 * Holds an editable copy of the gateway's registration and health-check settings. The constructor
 * loads values from the config object into backing fields through the public setters. Bound
 * controls then edit them, and each setter raises change notification. SaveModel copies everything
 * back into the same config object and clears IsModify. The password is never displayed: the view
 * model only carries the hashed text in Enpassword. Of the server list, only the first entry is
 * read or written.
 */
using ZALVIRIO.SCADA.Common;
using Log = ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.EdgeGateway;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.EdgeConfig.ViewModel
{
    using EdgeConfig = ZALVIRIO.SCADA.EdgeGateway.EdgeConfig;

    public class EdgeConfigViewModel : BaseViewModel
    {
        /// <summary>
        /// Same object as Model; LoadModel reads from this field while SaveModel writes through
        /// Model.
        /// </summary>
        EdgeConfig _config;
        int _Interval;
        int _HeartbeatTimeoutCount;
        bool _IsReconnect;
        int _RetryInterval;
        string _UserName;
        string _Psw;
        bool _Enabled;
        string _ServerIp;
        int _Port;

        public EdgeConfigViewModel(EdgeConfig config)
        {
            _config = config;
            Model = config;
            LoadModel();
        }
        /// <summary>
        /// Values go through the public setters so bound controls receive change notifications.
        /// Enpassword is assigned directly rather than through Psw, so the stored hash is not
        /// hashed a second time. A missing section or an empty ServerInfos list throws, and the
        /// exception is logged; fields assigned before that point keep their new values.
        /// </summary>
        public override void LoadModel()
        {
            try
            {
                Interval = _config.HealCheckConfig.Interval;
                HeartbeatTimeoutCount = _config.HealCheckConfig.HeartbeatTimeoutCount;
                IsReconnect = _config.HealCheckConfig.IsReConnect;
                RetryInterval = _config.RegisterConfig.RetryInterval;
                UserName = _config.RegisterConfig.UserName;
                Enpassword = _config.RegisterConfig.Psw;
                Enabled = _config.RegisterConfig.Enabled;
                ServerIp = _config.RegisterConfig.ServerInfos[0].Ip;
                Port = _config.RegisterConfig.ServerInfos[0].Port;
            }
            catch (Exception ex)
            {
                Log.Logger.Warn("EdgeConfigViewModel Error:" + ex.Message);
            }

        }
        /// <summary>
        /// Only ServerInfos[0] is updated, so the list needs at least one entry. Clearing IsModify
        /// marks the view model as matching the config again.
        /// </summary>
        public override void SaveModel()
        {
            EdgeConfig edgeConfig = Model as EdgeConfig;
            edgeConfig.HealCheckConfig.Interval = Interval;
            edgeConfig.HealCheckConfig.HeartbeatTimeoutCount = HeartbeatTimeoutCount;
            edgeConfig.HealCheckConfig.IsReConnect = IsReconnect;
            edgeConfig.RegisterConfig.RetryInterval = RetryInterval;
            edgeConfig.RegisterConfig.UserName = UserName;
            edgeConfig.RegisterConfig.Psw = Enpassword;
            edgeConfig.RegisterConfig.Enabled = Enabled;
            edgeConfig.RegisterConfig.ServerInfos[0].Ip = ServerIp;
            edgeConfig.RegisterConfig.ServerInfos[0].Port = Port;

            IsModify = false;
        }

        [DisplayName("心跳间隔")]
        [AutoViewProperty("心跳间隔", LanguageSourceKey = "HeartbeatInterval")]
        public int Interval
        {
            get { return _Interval; }
            set
            {
                if (value != _Interval)
                {
                    _Interval = value;
                    IsModify = true;
                    OnPropertyChanged("Interval");
                }
            }
        }
        [DisplayName("超时次数")]
        public int HeartbeatTimeoutCount
        {
            get { return _HeartbeatTimeoutCount; }
            set
            {
                if (value != _HeartbeatTimeoutCount)
                {
                    _HeartbeatTimeoutCount = value;
                    IsModify = true;
                    OnPropertyChanged("HeartbeatTimeoutCount");
                }
            }
        }
        [DisplayName("是否重连")]
        [AutoViewProperty("是否重连", LanguageSourceKey = "WhethertoReconnect")]
        public bool IsReconnect
        {
            get { return _IsReconnect; }
            set
            {
                if (value != _IsReconnect)
                {
                    _IsReconnect = value;
                    OnPropertyChanged("IsReconnect");
                }
            }
        }
        [DisplayName("注册间隔")]
        [AutoViewProperty("注册间隔", LanguageSourceKey = "RegistrationInterval")]
        public int RetryInterval
        {
            get { return _RetryInterval; }
            set
            {
                if (value != _RetryInterval)
                {
                    _RetryInterval = value;
                    OnPropertyChanged("RetryInterval");
                    IsModify = true;
                }
            }
        }
        [DisplayName("用户名")]
        [AutoViewProperty("用户名", LanguageSourceKey = "Username")]
        public string UserName
        {
            get { return _UserName; }
            set
            {
                if (value != _UserName)
                {
                    _UserName = value;
                    OnPropertyChanged("UserName");
                    IsModify = true;
                }
            }
        }
        /// <summary>
        /// The getter always returns a fixed mask, so bound controls never display the stored
        /// value. The setter has no equality check, so every assignment marks the view model
        /// modified. Input of 32 or more characters is stored unchanged. Shorter input is hashed,
        /// so a five-character entry becomes 32 hex digits.
        /// </summary>
        [DisplayName("密码")]
        [AutoViewProperty("密码", LanguageSourceKey = "Password")]
        public string Psw
        {
            get { return "******"; }

            set
            {
                Enpassword = value.Length > 31 ? value : Md5Password(value);
                OnPropertyChanged("Psw");
                IsModify = true;
            }
        }
        /// <summary>
        /// This is what SaveModel writes to RegisterConfig.Psw. LoadModel sets it directly, and the
        /// Psw setter sets it on edits.
        /// </summary>
        public string Enpassword { get; set; }
        [DisplayName("启用")]
        [AutoViewProperty("启用", LanguageSourceKey = "Enable")]
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                if (value != _Enabled)
                {
                    _Enabled = value;
                    OnPropertyChanged("Enabled");
                    IsModify = true;
                }
            }
        }
        [DisplayName("服务IP")]
        [AutoViewProperty("服务IP", LanguageSourceKey = "ServiceIP")]
        public string ServerIp
        {
            get { return _ServerIp; }
            set
            {
                if (value != _ServerIp)
                {
                    _ServerIp = value;
                    OnPropertyChanged("ServerIp");
                    IsModify = true;
                }
            }
        }
        [DisplayName("端口")]
        [AutoViewProperty("端口", LanguageSourceKey = "Port")]
        public int Port
        {
            get { return _Port; }
            set
            {
                if (value != _Port)
                {
                    _Port = value;
                    OnPropertyChanged("Port");
                    IsModify = true;
                }
            }
        }
        /// <summary>
        /// Null gives null, and a string of exactly 32 characters is returned as is. Any other
        /// input is encoded with the system default encoding and hashed with MD5. Because the
        /// result is always 32 characters long, hashing an already-hashed value returns it
        /// unchanged.
        /// </summary>
        public static string Md5Password(string str)
        {
            if (null == str)
                return null;
            if (str.Length == 32)
                return str;
            byte[] data = Encoding.Default.GetBytes(str);
            MD5CryptoServiceProvider csp = new MD5CryptoServiceProvider();
            byte[] md5result = csp.ComputeHash(data);
            // BitConverter renders the 16 hash bytes as 47 characters in the form "XX-XX-...".
            // Removing the hyphens and lowering the case leaves 32 lowercase hex digits.
            string result = BitConverter.ToString(md5result).Replace("-", "").ToLower();
            return result;
        }
    }
}
