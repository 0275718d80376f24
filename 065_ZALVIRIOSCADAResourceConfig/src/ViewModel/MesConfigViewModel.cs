/*
 * Edits the settings of one MES resource item, either a URL resource or a file resource, through
 * bindable properties, and writes them back to that item on Save. The constructor copies the
 * item's values in, and Save copies them out, each branching on the item's concrete type. The
 * password is kept twice: Password holds the real text, and DisplayPassword holds a string of '*'
 * of the same length. When edited masked text comes back from the UI, GetPassword rebuilds the
 * real password from it. Most setters raise PropertyChanged and set IsModify only when the value
 * actually changes.
 */
using System;
using System.ComponentModel;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Resource.Helper;
using ZALVIRIO.SCADA.Resource.MesResource;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.ComponentModel.DataAnnotations;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    public class MesConfigViewModel : UIModel
    {
        /// <summary>
        /// The resource item being edited. It is read in the constructor and written back only by
        /// Save.
        /// </summary>
        internal MesResourceBaseItemViewModel ItemViewModel
        { get; set; }

        /// <summary>
        /// Invoked by the PathType setter with the new PathType value.
        /// </summary>
        public Action<object> OptionChanged;
        private string _mesServerUrl;
        private string _userName;
        public IUICommand OpenFileCmd
        {
            get { return _openFileCmd; }
            set
            {
                if (value != _openFileCmd)
                {
                    _openFileCmd = value;
                    OnPropertyChanged("OpenFileCmd");
                }
            }
        }
        private string _password;
        private IUICommand _openFileCmd;
        private string _displayPassword;
        private int _overTime;
        private PathType _pathType;
        private string _filePath;
        private bool _containTitle;
        public string TypeName
        {
            get; set;
        }
        public MesConfigViewModel(MesResourceBaseItemViewModel item)
        {
            ItemViewModel = item;
            TypeName = item.ResourceType;
            // Its can-execute delegate always returns true, and its text-only caption is "...".
            OpenFileCmd = new UICommand(OpenFilePath, () => true, null, "...")
            {
                DisplayMode = DisplayMode.TextOnly
            };
            // Only URL and file items get their fields loaded; for any other item type, only
            // TypeName and ContainTitle are set.
            if (item is UrlResourceViewModel urlResourceViewModel)
            {
                MesServerUrl = urlResourceViewModel.MesUrl;
                UserName = urlResourceViewModel.UserName;
                // Password gets the stored value first, so GetPassword has an old value to merge
                // with if the decrypted text contains '*'; otherwise the DisplayPassword setter
                // replaces Password with the decrypted text.
                Password = urlResourceViewModel.Password;
                string pwd = ResourceHelper.DesDecrypt(Password);
                DisplayPassword = pwd;
                OverTime = urlResourceViewModel.ExpirationTime;
            }
            else if (item is FileResourceViewModel fileResourceViewModel)
            {
                FilePath = fileResourceViewModel.FilePath;
                UserName = fileResourceViewModel.UserName;
                Password = fileResourceViewModel.Password;
                string pwd = ResourceHelper.DesDecrypt(Password);
                DisplayPassword = pwd;
                PathType = fileResourceViewModel.PathType;
            }
            // ContainTitle is copied whatever the item's type.
            ContainTitle = ItemViewModel.ContainTitle;
        }

        public void Save()
        {
            // ContainTitle is written for every item type, while the other fields are written only
            // in the matching branch below.
            ItemViewModel.ContainTitle = ContainTitle;
            if (ItemViewModel is UrlResourceViewModel urlResourceViewModel)
            {
                urlResourceViewModel.MesUrl = MesServerUrl;
                urlResourceViewModel.UserName = UserName;
                // Password holds plain text while editing, so it is encrypted here before being
                // stored back on the item.
                urlResourceViewModel.Password = ResourceHelper.DesEncrypt(Password);
                urlResourceViewModel.ExpirationTime = OverTime;
            }
            else if (ItemViewModel is FileResourceViewModel fileResourceViewModel)
            {
                fileResourceViewModel.FilePath = FilePath;
                fileResourceViewModel.UserName = UserName;
                fileResourceViewModel.Password = ResourceHelper.DesEncrypt(Password);
                fileResourceViewModel.PathType = PathType;
            }
        }
        private object OpenFilePath(object[] paremeters)
        {
            return null;
        }


        /// <summary>
        /// 加密密码，不显示实际密码
        /// </summary>
        /// <param name="value">用户输入的密码</param>
        /// <returns></returns>
        private string EncryptPassword(string value)
        {
            // Returns one '*' per input character, so "abc" becomes "***". Null or empty input
            // gives an empty string.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            string result = string.Empty;
            string temp = value;
            for (int i = 0; i < temp.Length; i++)
            {
                result += "*";
            }
            return result;
        }

        /// <summary>
        /// 获取真实密码
        /// </summary>
        /// <param name="value">界面密码</param>
        /// <returns>真实密码</returns>
        private string GetPassword(string value)
        {
            // Input with no '*' is taken as the new real password. Otherwise, the leading and
            // trailing '*' runs are replaced by the matching characters of the old Password, and
            // only the middle comes from the input.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            if (!value.Contains("*"))
            {
                return value;
            }
            string old = Password ?? string.Empty;
            int prefix = 0;
            // The prefix is capped by the old password's length, so a mask longer than the old
            // password stops at its end.
            while (prefix < value.Length && prefix < old.Length && value[prefix] == '*')
            {
                prefix++;
            }
            int suffix = 0;
            // The suffix is limited to what remains after the prefix in both strings, so the two
            // runs never overlap.
            while (suffix < value.Length - prefix && suffix < old.Length - prefix && value[value.Length - 1 - suffix] == '*')
            {
                suffix++;
            }
            // Example: old "abcd" and input "****x" give prefix 4 and suffix 0, so the result is
            // "abcd" + "x" + "" = "abcdx".
            return old.Substring(0, prefix) + value.Substring(prefix, value.Length - prefix - suffix) + old.Substring(old.Length - suffix);
        }

        [DisplayName("Url地址")]
        [ReadOnly(false)]
        [StringType()]
        public string MesServerUrl
        {
            get => _mesServerUrl;
            set
            {
                if (value != _mesServerUrl)
                {
                    _mesServerUrl = value;
                    OnPropertyChanged("MesServerUrl");
                    // IsModify is set only on a real change, after the notification.
                    IsModify = true;
                }
            }
        }

        [DisplayName("用户")]
        [ReadOnly(false)]
        [StringType()]
        public string UserName
        {
            get => _userName;
            set
            {
                if (value != _userName)
                {
                    _userName = value;
                    OnPropertyChanged("UserName");
                    IsModify = true;
                }
            }
        }

        /// <summary>
        /// The real password. It is set through the DisplayPassword setter or the constructor, and
        /// Save encrypts it.
        /// </summary>
        public string Password { get; set; }
        [DisplayName("密码")]
        [StringType()]
        public string DisplayPassword
        {
            get => _displayPassword;
            set
            {
                // The comparison is against the stored mask, so re-entering an identical mask
                // string is ignored.
                if (_displayPassword != value)
                {
                    // The real password is derived from the raw input before the field is
                    // overwritten with its masked form. This setter does not set IsModify.
                    Password = GetPassword(value);
                    _displayPassword = EncryptPassword(value);
                    OnPropertyChanged("DisplayPassword");
                }
            }
        }

        /// <summary>
        /// Range declares the 1 to int.MaxValue bound as metadata only; the setter itself accepts
        /// any int.
        /// </summary>
        [DisplayName("过期时间(分)")]
        [Range(1, int.MaxValue)]
        public int OverTime
        {
            get => _overTime;
            set
            {
                if (_overTime != value)
                {
                    _overTime = value;
                    IsModify = true;
                    OnPropertyChanged("OverTime");
                }
            }
        }

        [DisplayName("类型")]
        public PathType PathType
        {
            get => _pathType;
            set
            {
                if (_pathType != value)
                {
                    _pathType = value;
                    IsModify = true;
                    // Subscribers see the new path type before PropertyChanged is raised for it.
                    OptionChanged?.Invoke(_pathType);
                    OnPropertyChanged("PathType");
                }
            }
        }

        [DisplayName("路径")]
        [ReadOnly(false)]
        [StringType(SelectorType.FilePath)]
        public string FilePath
        {
            get => _filePath;
            set
            {
                // The static Equals handles a null on either side.
                if (!Equals(_filePath, value))
                {
                    _filePath = value;
                    IsModify = true;
                    OnPropertyChanged("FilePath");
                }
            }
        }

        public bool ContainTitle
        {
            get => _containTitle;
            set
            {
                // Unlike the other edited fields, this setter does not set IsModify.
                if (value != _containTitle)
                {
                    _containTitle = value;
                    OnPropertyChanged("ContainTitle");
                }
            }
        }
    }
}
