/*
 * Builds the grid rows for one node of the IO tree. Rows are built only when the group is a device
 * node with at least one device. Each IO tag of the first device is wrapped in a
 * GatewayIOItemViewModel and added as a row. The row is also registered in the shared
 * IOTagViewModels dictionary, keyed by the tag's full name, which the polling loop reads values
 * for.
 */
using ZALVIRIO.SCADA.GatewayConfig.Clients;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.IOCore.Tag;
using System;
using System.Linq;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    public class GatewayIODataGridViewModel : CustomDataGridViewModel
    {
        protected override bool IsModelMap { get; set; }
        public GatewayIOViewModel DeviceIOTreeViewModel { get; set; }
        public DeviceGroup DeviceGroup { get; set; }

        public GatewayIODataGridViewModel(GatewayIOViewModel deviceIOTreeViewModel, DeviceGroup deviceGroup)
        {
            HiddenToolPanel = true;

            DeviceIOTreeViewModel = deviceIOTreeViewModel;

            // Folder groups also hold the devices attached to them in Devices, so this check is
            // what keeps a folder's grid from showing its first device's tags.
            if (!deviceGroup.IsDevice)
            {
                return;
            }
            if (deviceGroup.Devices.Count <= 0)
            {
                return;
            }
            // When IoTags is null, the null-conditional yields null and the grid stays empty.
            var ioTags = deviceGroup.Devices[0]?.IoTags?.Values;
            if (ioTags == null)
            {
                return;
            }
            foreach (var ioTag in ioTags)
            {
                var ioViewModel = new GatewayIOItemViewModel(ioTag, DeviceIOTreeViewModel);
                AddChild(ioViewModel);
                // Only the first view model registered for a full name receives polled values,
                // since OnTrick looks rows up through this dictionary.
                if (!DeviceIOTreeViewModel.IOTagViewModels.ContainsKey(ioTag.FullName))
                {
                    DeviceIOTreeViewModel.IOTagViewModels.Add(ioTag.FullName, ioViewModel);
                }
            }
        }
    }
}
