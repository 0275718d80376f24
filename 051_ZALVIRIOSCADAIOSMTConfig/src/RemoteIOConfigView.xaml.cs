/*
 * Builds a WPF editor for a remote IO configuration. The config is wrapped in a view model, and an
 * AutoView is generated for its IP address, IO channel and control model. The editor's enabled
 * state is bound to the view model's IsEnable. SaveModel reports whether saving succeeded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using ZALVIRIO.SCADA.IO.SMT;
using ZALVIRIO.SCADA.UICommon.AutoUI;

namespace ZALVIRIO.SCADA.IO.SMTConfig
{
    /// <summary>
    /// RemoteIOConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class RemoteIOConfigView : ZALVIRIO.SCADA.UICommon.View.BaseView
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        public RemoteIOConfigViewModel ViewModel = null;

        public RemoteIOConfigView()
        {
            InitializeComponent();
        }

        public RemoteIOConfigView(RemoteIOConfig config)
        {
            InitializeComponent();
            this.ViewModel = new RemoteIOConfigViewModel(config);
            // Editors are generated only for these three named view-model properties.
            AutoView auto = new AutoView(this.ViewModel, 2, System.Windows.Controls.Orientation.Horizontal, "IpAddress", "IOChannel", "ControlModel");
            auto.SetBinding(UIElement.IsEnabledProperty, new Binding("IsEnable") { Source = this.ViewModel });
            // The control model is picked from two labelled options, shown by Key and storing the
            // bool Value.
            auto.SetDataContext("ControlModel", new Dictionary<string, bool> {
            { "0开机1停机", false },
            { "1开机0停机", true } }, "Key", "Value");
            this.gp_remoteconfig.Content = auto;
            this.gp_remoteconfig.DataContext = this.ViewModel;
            this.gp_remoteconfig.IsEnabled = true;
            // The base view gets the same instance as the local field.
            base.ViewModel = this.ViewModel;
        }

        public override bool SaveModel()
        {
            bool ischange = true;
            // Any exception from saving is swallowed, so callers see only false.
            try
            {
                this.ViewModel.SaveModel();
            }
            catch (Exception)
            {
                ischange = false;
            }
            return ischange;
        }
    }
}
