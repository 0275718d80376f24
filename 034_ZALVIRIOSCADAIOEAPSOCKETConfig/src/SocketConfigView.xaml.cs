/*
 * Hosts the socket device settings editor. The device constructor builds a SocketConfigViewModel,
 * generates its controls with AutoView, and hands it to the base view. SaveModel then asks the
 * view model to write its values back.
 */
namespace ZALVIRIO.SCADA.IO.EAP.SOCKETConfig
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Controls;
    using ZALVIRIO.SCADA.IO.EAP.SOCKET;
    using ZALVIRIO.SCADA.IOConfig;
    using ZALVIRIO.SCADA.IOCore.Device;
    using ZALVIRIO.SCADA.UICommon.AutoUI;
    using ZALVIRIO.SCADA.UICommon.View;

    /// <summary>
    /// SocketConfigView.xaml 的交互逻辑
    /// </summary>
    public partial class SocketConfigView : BaseView
    {
        public SocketConfigViewModel _viewModel
        {
            get; set;
        }

        /// <summary>
        /// Loads no XAML and creates no view model, so _viewModel stays null.
        /// </summary>
        public SocketConfigView()
        {
        }

        public SocketConfigView(BaseDevice device)
        {
            this.InitializeComponent();

            _viewModel = new SocketConfigViewModel(device);

            // Lays out the view model's properties in two horizontal columns and names ContentType
            // as a property whose choices come from a list.
            AutoView autoView = new AutoView(_viewModel, 2, Orientation.Horizontal, new string[] { "ContentType" });
            // Fills the ContentType choices with four entries whose key and value are the same
            // text.
            autoView.SetDataContext("ContentType", new Dictionary<string, string>() { { "Xml", "Xml" }, { "Json", "Json" }, { "Csv", "Csv" }, { "Ini", "Ini" } }, "Key", "Value");
            grid_main.Children.Add(autoView);

            // Set last, after the generated controls exist.
            ViewModel = _viewModel;
        }

        /// <summary>
        /// Any exception from the view model's save is swallowed and reported as false.
        /// </summary>
        public override bool SaveModel()
        {
            bool res = true;
            try
            {
                _viewModel.SaveModel();
            }
            catch (Exception)
            {
                res = false;
            }
            return res;
        }
    }
}
