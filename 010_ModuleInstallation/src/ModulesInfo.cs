namespace ModuleInstallation
{
    /// <summary>
    /// 系统模组列表与卸载结果中的一行
    /// </summary>
    public class ModulesInfo : NotifyPropertyChanged
    {
        private bool _isCheck;
        private string _name;
        private string _description;
        private string _signStr;
        private ModuleViewModel ModuleViewModel { get; set; }

        public ModulesInfo(ModuleViewModel moduleViewModel)
        {
            ModuleViewModel = moduleViewModel;
        }

        public bool IsCheck
        {
            get { return _isCheck; }
            set
            {
                if (_isCheck != value)
                {
                    _isCheck = value;
                    ModuleViewModel?.ModulesIsCheckStatusChanged?.Invoke(value);
                    OnPropertyChanged("IsCheck");
                }
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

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
        /// 卸载结果
        /// </summary>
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
    }
}
