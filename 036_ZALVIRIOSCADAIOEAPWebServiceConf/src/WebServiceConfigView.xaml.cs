/*
 * Builds a device's configuration screen: the device constructor wraps the device in a
 * WebServiceConfigModel, generates an AutoView for its Url and ContentType properties, and places
 * it in grid_main. SaveModel hands saving to that model and reports any exception as false.
 */
using ZALVIRIO.SCADA.IO.EAP.WebService;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZALVIRIO.SCADA.IO.EAP.WebServiceConfig
{
    /// <summary>
    /// WebServiceConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class WebServiceConfigView : BaseView
    {
        private WebServiceConfigModel _viewModel;

        public WebServiceConfigView()
        {
            InitializeComponent();
        }

        public WebServiceConfigView(BaseDevice device)
        {
            InitializeComponent();

            _viewModel = new WebServiceConfigModel(device);
            AutoView autoView = new AutoView(_viewModel, 1, System.Windows.Controls.Orientation.Horizontal, "Url", "ContentType");
            // Each choice uses the same string as key and value, bound through "Key" and "Value",
            // so the shown text equals the stored value.
            autoView.SetDataContext("ContentType", new Dictionary<string, string>(){
                {"Xml", "Xml"},
                {"Json", "Json"},
                {"Csv", "Csv"},
                {"Ini", "Ini"},
            }, "Key", "Value");

            grid_main.Children.Add(autoView);

            this.ViewModel = _viewModel;
        }

        public override bool SaveModel()
        {
            bool result = true;
            try
            {
                _viewModel.SaveModel();
            }
            catch (Exception)
            {

                // The exception itself is discarded; callers only see false.
                result = false;
            }
            return result;
        }
    }
}
