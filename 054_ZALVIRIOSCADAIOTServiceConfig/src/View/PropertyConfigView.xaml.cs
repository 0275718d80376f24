/*
 * Hosts an editor where the user picks server models as entities and edits their properties, tag
 * bindings and dispatch settings in a grid. The view model comes either from the constructor or
 * from Init, which wraps the first passed object when it is an IOTServiceManage. SetViewModel then
 * adds two dialog columns to the grid and wires up the entity list. Selecting an entity points the
 * property grid at that entity's properties, and double-clicking the entity opens its dispatch
 * browser. The save button only raises NotifySave, while Save first pushes view model edits into
 * the module and then saves the module.
 */
using ZALVIRIO.SCADA.IOTService;
using ZALVIRIO.SCADA.IOTService.Helper;
using ZALVIRIO.SCADA.IOTServiceConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.IOTServiceConfig.View
{
    /// <summary>
    /// PropertyConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class PropertyConfigView : UICommon.Controls.BaseMELLARIAUserControl, IView, IUIModule
    {
        /// <summary>
        /// Entity collection taken from the view model; it feeds the list and is the target of add,
        /// remove and sync.
        /// </summary>
        private EntitysViewModel _entitys;
        private IOTServiceManageViewModel _viewModel;
        /// <summary>
        /// Stays null when the view is built through the view-model constructor, so Save then skips
        /// the module save.
        /// </summary>
        private IOTServiceManage _iotServiceManage;

        public event EventHandler NotifySave;

        public string Id { get; set; } = "ZALVIRIO.SCADA.IOTServiceConfig.View.PropertyConfigView,ZALVIRIO.SCADA.IOTServiceConfig.dll";

        public string DisplayName { get; set; } = "物联服务";

        public PropertyConfigView()
        {
            InitializeComponent();
        }
       
        public PropertyConfigView(IOTServiceManageViewModel viewModel)
            : this()
        {
            SetViewModel(viewModel);
        }

        /// <summary>
        /// The project view creates this view by the module's DevType and hands it the module.
        /// </summary>
        public void Init(params object[] paramers)
        {
            // Only the first argument is used; a null or empty array, or a first item of another
            // type, leaves the view without a view model.
            _iotServiceManage = paramers?.FirstOrDefault() as IOTServiceManage;
            if (_iotServiceManage != null)
            {
                SetViewModel(new IOTServiceManageViewModel(_iotServiceManage));
            }
        }

        /// <summary>
        /// Writes the edits into the module and the module into its file.
        /// </summary>
        public void Save()
        {
            // Edits must reach the module before the module is saved, or pending grid changes
            // would be left out of the file.
            _viewModel?.SaveModel();
            _iotServiceManage?.Save();
        }

        public void Close()
        {
        }

        private void Bt_Save_Click(object sender, RoutedEventArgs e)
        {
            NotifySave?.Invoke(this, EventArgs.Empty);
        }

        private void SetViewModel(IOTServiceManageViewModel viewModel)
        {
            InitializeComponent();
            // Insert at index 2 requires at least two existing columns from the XAML, otherwise
            // the collection throws an out-of-range exception.
            DataGridColumn col1 = new DataGridColTextDialog("绑定地址", "TagPath", "ChooseLinkTagCommand", "DeleteLinkTagCommand", false, false) { MinWidth = 150, MaxWidth = 400 }.CreateColumn();
            dg_property.Columns.Insert(2, col1);

            DataGridColumn col2 = new DataGridColTextDialog("发送方式", "DispatchConfig", "ChooseDispatchConfigCommand", "DeleteDispatchConfigCommand", false, false) { MinWidth = 150, MaxWidth = 400 }.CreateColumn();
            dg_property.Columns.Insert(3, col2);

            _viewModel = viewModel;

            _entitys = viewModel.EntitysViewModel;
            // The grid gets no rows until an entity is selected.
            Lst_Entity.ItemsSource = _entitys.ChildViewModels;

            Lst_Entity.SelectionChanged += Lst_Entity_SelectionChanged;
            Lst_Entity.MouseDoubleClick += Lst_Entity_MouseDoubleClick;

        }

        private void Lst_Entity_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Lst_Entity.SelectedItem as EntityViewModel != null)
            {
                (Lst_Entity.SelectedItem as EntityViewModel).OpenDispatchBrowser(null);
            }
        }

        private void Lst_Entity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Lst_Entity.SelectedItem as EntityViewModel != null)
            {
                // Rebinding the DataContext switches every column to the chosen entity's
                // properties; clearing the selection keeps the previous entity's rows shown.
                dg_property.DataContext = (Lst_Entity.SelectedItem as EntityViewModel).Properties;
            }
        }

        private void Bt_Del_Click(object sender, RoutedEventArgs e)
        {
            if (Lst_Entity.SelectedItem as EntityViewModel != null)
            {
                // Does nothing when no entity is selected.
                _entitys.RemoveChild(Lst_Entity.SelectedItem as EntityViewModel, true);
            }
        }

        private void Bt_Add_Click(object sender, RoutedEventArgs e)
        {
            // The selector receives the server models and a snapshot list of the current entities.
            FrmModelsSelector selModels = new FrmModelsSelector(_viewModel.ModelsOnServer, _entitys.ChildViewModels.ToList())
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            if (selModels.ShowDialog() == true)
            {
                var selectedModelIds = selModels.SelectedModels.ToDictionary(t => t.Key, t => t.Value);
                // Keeps only the server entities whose ids were selected; a null result from
                // GetEntities ends the sync with no changes. Example: selected {A,B}, server has
                // A, B and C, so models holds A and B.
                var models = DtoApi.GetEntities(new ModelsRequestDto())?.data.items.Where(o => selectedModelIds.ContainsKey(o.Id)).ToDictionary(t => t.Id, t => t);
                if (models == null)
                {
                    return;
                }

                // ToList snapshots the entities so they can be removed while iterating; this drops
                // every entity that is no longer selected.
                foreach (EntityViewModel item in _entitys.ChildViewModels.Where(t => !models.ContainsKey(t.Id)).ToList())
                {
                    _entitys.RemoveChild(item, true);
                };

                var modelDic = _entitys.ChildViewModels.ToDictionary(t => t.Id, t => t);
                // Only models that have no entity yet are added, and a model whose new view model
                // has an empty Name is skipped.
                foreach (KeyValuePair<string, EntityEto> item in models.Where(t=>!modelDic.ContainsKey(t.Key)))
                {
                    EntityViewModel tVMChild = new EntityViewModel(item.Value);
                    if (!string.IsNullOrEmpty(tVMChild.Name))
                    {
                        _entitys.AddChild(tVMChild);
                    }
                }
                // After the removals and additions, every remaining entity's id is a key of
                // models, so the lookup below finds it.
                foreach (EntityViewModel item in _entitys.ChildViewModels)
                {
                    EntityEto model = models[item.Id];
                    // Collects the properties missing from the model before removing them, so the
                    // child collection is not changed while it is being enumerated.
                    IEnumerable<PropertyViewModel> delPro = item.Properties.ChildViewModels.Where(t => !model.Properties.Any(p => p.Id == t.Id)).ToList();

                    item.FriendlyName = model.FriendlyName;
                    item.Name = model.Name;
                    foreach (PropertyViewModel item1 in delPro)
                    {
                        item.Properties.RemoveChild(item1, true);
                    }

                    // Built after the deletions, so it holds only the surviving properties.
                    Dictionary<string, PropertyViewModel> proDic = item.Properties.ChildViewModels.ToDictionary(t=>t.Id,t=>t);

                    IEnumerable<Property> addPro = model.Properties.Where(t => !proDic.ContainsKey(t.Id));
                    // Matching properties keep their view model and only take the model's current
                    // fields.
                    foreach (Property item1 in model.Properties.Where(t=>proDic.ContainsKey(t.Id)))
                    {
                        PropertyViewModel tChild = proDic[item1.Id];
                        tChild.Name = item1.Name;
                        tChild.FriendlyName = item1.FriendlyName;
                        tChild.Desc = item1.Desc;
                        tChild.Unit = item1.Unit;
                        tChild.Type = item1.Type;
                        
                    }

                    foreach (Property item1 in addPro )
                    {
                        // New properties are linked to their owning entity view model.
                        item.Properties.AddChild(new PropertyViewModel(item, item1));
                    }
                }
            }
        }

        private void dg_property_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Shows 1-based row numbers, so index 0 becomes 1.
            e.Row.Header = e.Row.GetIndex()+1;
        }
    }
}
