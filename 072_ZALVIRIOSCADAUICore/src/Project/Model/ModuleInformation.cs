/*
 * Holds the state of one row in a module selection list: its name and display label, its sort
 * index, and flags for custom, supported, enabled and checked. IsEnable and Checked raise change
 * notification. LoadModel and SaveModel are empty overrides.
 */
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.UICore.Project.Model
{
    public class ModuleInformation : BaseViewModel
    {
        /// <summary>
        /// Sort key that ReSort orders by. Catalog modules take it from their plug-in info, and
        /// unsupported project modules get 0.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 是否自定义模块
        /// </summary>
        public bool IsCutomModule { get; set; }

        /// <summary>
        /// 显示名称
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// 模块名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Defaults to supported. Only entries for project modules missing from the plug-in
        /// catalogs are marked unsupported.
        /// </summary>
        public bool IsSupport { get; set; } = true;

        private bool _isEnable = true;

        public bool IsEnable
        {
            get { return _isEnable; }
            set
            {
                if (_isEnable != value)
                {
                    _isEnable = value;
                }
                // Notification is raised on every assignment, even when the value is unchanged.
                OnPropertyChanged(nameof(IsEnable));
            }
        }

        private bool _checked;

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                }
                OnPropertyChanged(nameof(Checked));
            }
        }
        public bool CanEdit { get; }

        public ModuleInformation(string name, int index, bool isCustom)
        {
            Name = name;
            IsCutomModule = isCustom;
            // Custom modules get a suffix, so a name "Foo" shows as "Foo(自定义)". The label is fixed
            // here and does not follow later changes to Name.
            DisplayName = IsCutomModule ? Name + @"(自定义)" : Name;
            Index = index;
        }

        public override void LoadModel()
        {
        }

        public override void SaveModel()
        {
        }
    }
}
