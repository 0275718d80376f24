/*
 * Builds the configuration panel for a device by wrapping it in a WebapiConfigModel, generating an
 * AutoView over Url, ContentType and UpdateType, and exposing that model as ViewModel; SaveModel
 * later persists through the same model.
 */
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.AutoUI;
using ZALVIRIO.SCADA.UICommon.Common;
using ZALVIRIO.SCADA.UICommon.View;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.IO.EAP.WebapiConfig
{
    public partial class WebapiConfigView : BaseView
    {
        WebapiConfigModel _viewModel;
        public WebapiConfigView()
        {
            InitializeComponent();
        }
        public WebapiConfigView(BaseDevice device)
            : this()
        {
            _viewModel = new WebapiConfigModel(device);

            AutoView configView = new AutoView(_viewModel, 1, System.Windows.Controls.Orientation.Horizontal, 
                "Url", "ContentType", "UpdateType");
            // ContentType is limited to four formats, and each key equals its value, so the shown
            // text is also the stored one.
            configView.SetDataContext("ContentType", new Dictionary<string, string>() { { "Xml", "Xml" }, 
                { "Json", "Json" }, { "Csv", "Csv" }, { "Ini", "Ini" } }, "Key", "Value");

            grid_main.Children.Add(configView);

            ViewModel = _viewModel;
        }

        public override bool SaveModel()
        {
            bool result = true;
            try
            {
                _viewModel.SaveModel();
            }
            catch (Exception ex)
            {
                // Any save exception, including the null model left by the parameterless
                // constructor, becomes false instead of propagating.
                result = false;
            }

            return result;
        }
    }
}
