namespace ModuleInstallation
{
    /// <summary>
    /// 系统驱动列表与卸载结果中的一行
    /// </summary>
    public class DrivesInfo : NotifyPropertyChanged
    {
        private bool _isCheck;
        private string _name;
        private string _category;
        private string _signStr;
        private ModuleViewModel ModuleViewModel { get; set; }

        public DrivesInfo(ModuleViewModel moduleViewModel)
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
                    ModuleViewModel?.DrivesIsCheckStatusChanged?.Invoke(value);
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

        public string Category
        {
            get { return _category; }
            set
            {
                if (_category != value)
                {
                    _category = value;
                    OnPropertyChanged("Category");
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
