/*
 * Holds one package entry listed for installation: a check flag, file name, path, version text, a
 * SignStr marker, an enable flag and a list of DLL names. Each property raises change notification
 * through the NotifyPropertyChanged base only when its value actually changes. Changes to IsCheck
 * are also pushed to the owning ModuleViewModel through its FilesIsCheckStatusChanged delegate.
 * FileSelected's install handler rejects the whole batch if any checked entry has a non-empty
 * SignStr.
 */
using System.Collections.Generic;

namespace ModuleInstallation
{
    public class FileInfo : NotifyPropertyChanged
    {
        #region [Property Def]
        private bool _isCheck;
        private string _fileName;
        private string _filePath;
        private string _versionInfo;
        private string _signStr;
        private bool _isEnable;
        private List<string> _fileDlls;
        /// <summary>
        /// Owner that receives check-state changes; it may be null, and the null-conditional call
        /// in IsCheck tolerates that.
        /// </summary>
        private ModuleViewModel ModuleViewModel { get; set; }

        #endregion [Property Def]

        public FileInfo(ModuleViewModel moduleViewModel)
        {
            ModuleViewModel = moduleViewModel;
        }

        public bool IsCheck
        {
            get { return _isCheck; }
            set
            {
                // Assigning the current value does nothing, so select-all over rows that are
                // already checked fires neither the view-model callback nor PropertyChanged.
                if (_isCheck != value)
                {
                    _isCheck = value;
                    // The view model hears the new value before bound controls get
                    // PropertyChanged.
                    ModuleViewModel?.FilesIsCheckStatusChanged?.Invoke(value);
                    OnPropertyChanged("IsCheck");
                }
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    OnPropertyChanged("FileName");
                }
            }
        }

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                if (_filePath != value)
                {
                    _filePath = value;
                    OnPropertyChanged("FilePath");
                }
            }
        }

        public string VersionInfo
        {
            get { return _versionInfo; }
            set
            {
                if (_versionInfo != value)
                {
                    _versionInfo = value;
                    OnPropertyChanged("VersionInfo");
                }
            }
        }

        public string SignStr
        {
            get { return _signStr; }
            set
            {
                if (_signStr != value)
                {
                    _signStr = value;
                    OnPropertyChanged("SignStr");
                }
            }
        }

        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                if (_isEnable != value)
                {
                    _isEnable = value;
                    OnPropertyChanged("IsEnable");
                }
            }
        }

        public List<string> FileDlls
        {
            get { return _fileDlls; }
            set
            {
                // Compared by reference, so adding to or removing from the same list instance
                // raises no notification; only assigning a different list does.
                if (_fileDlls != value)
                {
                    _fileDlls = value;
                    OnPropertyChanged("FileDlls");
                }
            }
        }
    }
}
