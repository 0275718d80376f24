/*
 * Builds a device settings editor: the device constructor wraps the device in a view model and
 * adds a generated form, and SaveModel reports whether saving succeeded.
 */
using System;
using ZALVIRIO.SCADA.IO.DVP;
using Entity = ZALVIRIO.SCADA.IOCore.Device;
using View = ZALVIRIO.SCADA.UICommon.View;
using ViewModel = ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Windows;
using ZALVIRIO.SCADA.UICommon.AutoUI;

namespace ZALVIRIO.SCADA.IO.DVPConfig
{
    public partial class DVPConfigView : View.BaseView
    {
        private DVPViewModel _viewModel;

        /// <summary>
        /// Leaves _viewModel null, so SaveModel here ends in the catch and returns false.
        /// </summary>
        public DVPConfigView()
        {
            InitializeComponent();
        }

        public DVPConfigView(Entity.BaseDevice device)
        {
            this.InitializeComponent();
            this._viewModel = new DVPViewModel(device);
            // Needs _viewModel created first; the form is built over it with the four named
            // fields.
            this.grid_main.Children.Add(new AutoView(this._viewModel, 2,System.Windows.Controls.Orientation.Horizontal, "DeviceNo", "MaxPackageLength","CommunicationModel", "StringFormat"));
            this.ViewModel = this._viewModel;
        }

        public override bool SaveModel()
        {
            bool check = true;
            // Any exception from saving becomes false instead of reaching the caller.
            try
            {
                this._viewModel.SaveModel();
            }
            catch (Exception)
            {
                check = false;
            }
            return check;
        }
    }
}
