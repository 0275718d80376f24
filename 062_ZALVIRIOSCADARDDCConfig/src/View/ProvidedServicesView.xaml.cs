/*
 * Builds the redundancy services panel at run time. For each module in the view model's
 * MoudleRddcStatus that the server host also reports, it adds a boolean AutoViewItem labelled with
 * the module's display name and places all of them in one AutoView. Each toggle is written back
 * into the dictionary and marks the view model as modified.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.RDDCConfig.ViewModel;
namespace ZALVIRIO.SCADA.RDDCConfig.View
{
    /// <summary>
    /// ProvidedServicesView.xaml 的交互逻辑
    /// </summary>
    public partial class ProvidedServicesView : UserControl
    {
        private readonly ProvidedServicesViewModel _providedServicesViewModel;

        public ProvidedServicesView(ProvidedServicesViewModel providedServicesViewModel)
        {
            InitializeComponent();
            _providedServicesViewModel = providedServicesViewModel;

            DataContext = providedServicesViewModel;
            var moduleSysInfos = ServerHostManager.GetModuleSysInfos();


            var autoViewItems = new List<AutoViewItem>();

            //自动生成界面
            foreach (var keyValuePair in providedServicesViewModel.MoudleRddcStatus)
            {
                // A module without system info gets no checkbox, and its stored status is left
                // untouched.
                if (!moduleSysInfos.TryGetValue(keyValuePair.Key, out var info))
                {
                    continue;
                }

                // Tag keeps the original key/value pair so the change handler can find the
                // dictionary key. Only Key is read later, because Value goes stale after the first
                // toggle.
                var autoViewItem = new AutoViewItem
                {
                    Type = typeof(bool),
                    BindingPath = "Value",
                    DisplayName = info.DisplayName,
                    Value = keyValuePair.Value,
                    Tag = keyValuePair,
                };
                autoViewItems.Add(autoViewItem);
                autoViewItem.PropertyChanged += AutoViewItem_PropertyChanged;
            }

            var autoView = new AutoView(autoViewItems, 2, Orientation.Horizontal);
            gp_ProjectService.Content = autoView;


        }

        private void AutoViewItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                AutoViewItem item = (AutoViewItem)sender;
                // The dictionary is updated by key, overwriting the existing entry. The
                // enumeration that created the items finished in the constructor, so this write
                // cannot disturb it.
                _providedServicesViewModel.MoudleRddcStatus[((KeyValuePair<string, bool>)item.Tag).Key] = (bool)item.Value;
                _providedServicesViewModel.IsModify = true;
            }
        }
    }
}
