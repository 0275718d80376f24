/*
 * Builds a three-level device picker from the installed drive list: category, then manufacturer,
 * then device name. The constructor groups the drives into lookup tables and sends every category
 * through the first static callback. Picking a category or a manufacturer sends the next level's
 * items through the second or third callback. The chosen name is stored and later used either to
 * load that drive's JSON description and create its runtime device with a default channel, or to
 * uninstall the drive.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.IOCore.Channel;
using ZALVIRIO.SCADA.IOCore.Config;
using ZALVIRIO.SCADA.IOCore.Device;

namespace ZALVIRIO.SCADA.IOConfig.ViewModel
{
    public class SelectDeviceViewModel
    {
        /// <summary>
        /// Set by SendValues. It becomes null when instance creation fails, and it keeps its old
        /// value when no drive matches the chosen name.
        /// </summary>
        public BaseDevice Device;
        public delegate void DelegateTransferItem(ListViewItem item);
        /// <summary>
        /// Receives category items. It must be assigned before construction, because the
        /// constructor invokes it unguarded.
        /// </summary>
        public static DelegateTransferItem MyDelegateTransferItem;
        /// <summary>
        /// Receives manufacturer items for the selected category.
        /// </summary>
        public static DelegateTransferItem MyDelegateTransferItem1;
        /// <summary>
        /// Receives device-name items for the selected manufacturer.
        /// </summary>
        public static DelegateTransferItem MyDelegateTransferItem2;

        /// <summary>
        /// Name chosen through ReturnNameValue. While it is null, SendValues returns without doing
        /// anything.
        /// </summary>
        public string _nameItems;
        private readonly List<IODriveInfo> _ioDriveInfos = IODriveInfo.GetAllDrives();

        /// <summary>
        /// Maps each category to the distinct manufacturers that have drives in it.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _categoryDictionary = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// Maps each manufacturer to its device names across all categories. A manufacturer found
        /// under two categories therefore lists names from both, because AddNameValue looks it up
        /// by manufacturer alone.
        /// </summary>
        private readonly Dictionary<string, HashSet<string>> _manufactureDictionary = new Dictionary<string, HashSet<string>>();
        private readonly Dictionary<string, HashSet<string>> _nameDictionary = new Dictionary<string, HashSet<string>>();
        /// <summary>
        /// These lists hold distinct values in first-seen order. Drives with categories A, B, A
        /// yield [A, B], so items appear in drive-list order.
        /// </summary>
        private readonly List<string> _categoryList = new List<string>();
        private readonly List<string> _manufactureList = new List<string>();
        private readonly List<string> _nameList = new List<string>();

        public SelectDeviceViewModel()
        {
            IoDrivesTable();
            AddCategoryValue();
        }

        public void IoDrivesTable()
        {
            if (_ioDriveInfos == null)
                return;
            // Keeps only values not yet in the list, using a linear scan per drive.
            foreach (IODriveInfo sampel in _ioDriveInfos.Where(sampel => _categoryList.All(t => t != sampel.Category)))
            {
                _categoryList.Add(sampel.Category);
            }

            foreach (string category in _categoryList)
            {
                // Add cannot hit a duplicate key, because the list entries are already distinct.
                _categoryDictionary.Add(category, new HashSet<string>());
                foreach (IODriveInfo drivesTable in _ioDriveInfos.Where(drivesTable => drivesTable.Category == category))
                {
                    _categoryDictionary[category].Add(drivesTable.Manufacture);
                }
            }

            foreach (IODriveInfo manufactureItem in _ioDriveInfos.Where(manufactureItem => _manufactureList.All(t => t != manufactureItem.Manufacture)))
            {
                _manufactureList.Add(manufactureItem.Manufacture);
            }

            foreach (string manufacturename in _manufactureList)
            {
                _manufactureDictionary.Add(manufacturename, new HashSet<string>());
                foreach (IODriveInfo drivesTable in _ioDriveInfos.Where(drivesTable => drivesTable.Manufacture == manufacturename))
                {
                    _manufactureDictionary[manufacturename].Add(drivesTable.Name);
                }
            }
            foreach (IODriveInfo nameItem in _ioDriveInfos.Where(nameItem => _nameList.All(t => t != nameItem.Name)))
            {
                _nameList.Add(nameItem.Name);
            }

            foreach (string name in _nameList)
            {
                _nameDictionary.Add(name, new HashSet<string>());
                foreach (IODriveInfo drivesTable in _ioDriveInfos.Where(drivesTable => drivesTable.Name == name))
                {
                    // Concatenates without separators. For example, category "PLC", manufacturer
                    // "M" and name "N" store "PLCMN".
                    _nameDictionary[name].Add(drivesTable.Category + drivesTable.Manufacture + drivesTable.Name);
                }
            }
        }

        public void AddCategoryValue()
        {
            foreach (string category in _categoryList)
            {
                ListViewItem item = new ListViewItem
                {
                    Content = category
                };
                MyDelegateTransferItem(item);
            }
        }

        public void AddManufactureValue(ListViewItem category)
        {
            // Scans every entry and compares its key with the item's text, rather than using a
            // direct lookup.
            foreach (KeyValuePair<string, HashSet<string>> manufacture in _categoryDictionary)
            {
                if (category.Content.ToString() == manufacture.Key)
                {
                    foreach (string manufactureItem in manufacture.Value)
                    {
                        ListViewItem item = new ListViewItem
                        {
                            Content = manufactureItem
                        };
                        MyDelegateTransferItem1(item);
                    }
                }
            }
        }

        public void AddNameValue(ListViewItem manufacture)
        {
            // Handles the case where no manufacturer is selected.
            if (manufacture == null)
                return;
            foreach (KeyValuePair<string, HashSet<string>> name in _manufactureDictionary)
            {
                if (manufacture.Content.ToString() == name.Key)
                {
                    foreach (string values in name.Value)
                    {
                        ListViewItem item = new ListViewItem()
                        {
                            Content = values
                        };
                        MyDelegateTransferItem2(item);
                    }
                }
            }
        }

        public void ReturnNameValue(ListViewItem name)
        {
            // A null selection leaves the previous choice in place.
            if (name == null)
                return;
            _nameItems = name.Content.ToString();
        }

        public void SendValues()
        {
            foreach (IODriveInfo drivesTable in _ioDriveInfos)
            {
                // Checked on each pass, so when no name is chosen the method exits before any
                // drive is loaded.
                if (_nameItems == null)
                    return;

                // Matches by name only, so when two manufacturers share a name, the first drive in
                // list order is tried first.
                if (drivesTable.Name == _nameItems)
                {
                    JsonRepository jsonRepository = new JsonRepository(drivesTable.FilePath);
                    jsonRepository.Load(typeof(DriveInfo));
                    // The warning does not stop processing. The cast below then yields null, and
                    // the loop moves on to the next drive.
                    if (jsonRepository.Model == null)
                        Logger.Warn("选择设备界面根据【" + drivesTable.FilePath + "】反序列化成DriveInfo不成功，请确认相应的目录是否存在对应的文件或者文件的配置是否正确。");
                    DriveInfo driveInfo = jsonRepository.Model as DriveInfo;
                    if (driveInfo != null)
                    {
                        if (jsonRepository.Model == null)
                            Logger.Warn(string.Format("{0}为空", jsonRepository.Model));
                        // RunType names the concrete device type to instantiate.
                        Device = CreateInstanceHelper.CreateInstance<BaseDevice>(driveInfo.RunType);

                        if (Device == null)
                        {
                            Logger.Error("创建" + driveInfo.Name + "失败");
                            // On failure, moves on to any later drive with the same name.
                            continue;
                        }

                        Device.DeviceType = driveInfo.Name;
                        Device.DeviceModels = driveInfo.Models;
                        Channel channel = Device.CreateDefalutChannel();
                        Device.Channels.Add(channel);
                        // Stops after the first device is created successfully, so Device keeps
                        // one default channel.
                        break;
                    }
                }
            }
        }

        public void UnInstallDrive()
        {
            // Uses the name stored by ReturnNameValue, which is null if nothing was chosen.
            IODriveInfo.UnInstallDrive(_nameItems);
        }
    }
}
