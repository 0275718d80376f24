/*
 * Holds view-model data for module selection. ModuleManageViewModel exposes a replaceable
 * collection of ModuleInformation entries, and its load and save steps do nothing.
 * ModuleInformation copies just a module's name and a checked flag. MenuItemModel wraps a delegate
 * command in a UICommand, passing the header along and setting the logo path as the icon.
 */
using System.Collections.ObjectModel;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.PlugIn;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace RalmeBex.ViewModel
{
    public class ModuleManageViewModel : BaseViewModel
    {
        private ObservableCollection<ModuleInformation> _moduleCollection;

        public ObservableCollection<ModuleInformation> ModuleCollection
        {
            get
            {
                return _moduleCollection;
            }
            set
            {
                // The comparison is by reference, so a notification is raised only when a
                // different collection instance is assigned; edits inside the same collection are
                // reported by the collection itself.
                if (_moduleCollection != value)
                {
                    _moduleCollection = value;

                    OnPropertyChanged(nameof(ModuleCollection));

                }
            }

        }
        public ModuleManageViewModel()
        {
        }

        public override void LoadModel()
        {

        }

        public override void SaveModel()
        {

        }

    }

    public class ModuleInformation
    {
        public string Name { get; set; }
        public bool Checked { get; set; }

        /// <summary>
        /// 勾选后需要联动选择的模组
        /// </summary>
        public ModuleInfo DependencyModuleInfo { get; set; }

        /// <summary>
        /// DependencyModuleInfo is not set here and stays null until it is assigned.
        /// </summary>
        public ModuleInformation(ModuleInfo moduleInfo, bool check = false)
        {
            Name = moduleInfo.Name;
            Checked = check;
        }
    }

    public class MenuItemModel
    {
        public string Header { get; set; }

        public string LogoPath { get; set; }
        public UICommand Command { get; set; }
        public MenuItemModel(string header, string logoPath, DelegateCommand executeMethod)
        {
            Header = header;
            LogoPath = logoPath;
            Command = new UICommand(executeMethod, null, null, Header);
            Command.Icon = LogoPath;
        }
    }
}
