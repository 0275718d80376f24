/*
 * The grid of electron-device rows is backed by a Dictionary of ElectornDevice keyed by
 * MesDeviceId, with the whole toolbar hidden. RefreshModel swaps in a new dictionary and rebuilds
 * the rows. LoadModel lets links saved in the owner's shared TotalElectornDevices map override the
 * dictionary's own. SaveModel rebuilds the dictionary from the rows and updates the shared map,
 * and Remove drops a row's entry from that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.ElectronToolKit.Model;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.VariableBrowser;
using System.Windows;
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.IOCore.Channel;
using ZALVIRIO.SCADA.IOCore.Channel.Net;
using ZALVIRIO.SCADA.IOCore.Channel.Serial;
using ZALVIRIO.SCADA.IOCore.Device;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.VariableBrowser.ViewModel;

namespace ZALVIRIO.SCADA.ElectronToolKitView.ViewModel
{
    public class ElectornDeviceItemsViewModel : CustomDataGridViewModel
    {
        /// <summary>
        /// Owner whose TotalElectornDevices map is shared with every row for the duplicate-link
        /// check.
        /// </summary>
        private DeviceInfoViewModel _deviceInfoViewModel;
        protected override bool IsModelMap { get; set; }

        public ElectornDeviceItemsViewModel(DeviceInfoViewModel parent)
        {
            _deviceInfoViewModel = parent;
            // Every toolbar button and the panel are hidden, so the grid offers no add, delete,
            // import, export, save or clear actions of its own.
            HiddenToolPanel = true;
            HiddenToolAddButton = true;
            HiddenToolDeleteButton = true;
            HiddenToolInsetButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolSaveButton = true;
            HiddenToolTemplateButton = true;
            HiddenToolClearButton = true;
        }

        /// <summary>
        ///     刷新数据
        /// </summary>
        /// <param name="electornDevices"></param>
        public void RefreshModel(Dictionary<string, ElectornDevice> electornDevices)
        {
            // The new dictionary replaces the old one, and the old rows are removed before new
            // rows are built from it.
            Model = electornDevices;
            ClearChilds();
            LoadModel();
        }

        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                if (selectedBaseViewModel == null)
                {
                    return false;
                }

                // Removing a row also drops its MesDeviceId from the shared map, so its linked
                // device is no longer counted as taken; this grid's dictionary changes only on the
                // next SaveModel.
                if (selectedBaseViewModel is ElectornDeviceItemViewModel farmBoardPort)
                {
                    RemoveChild(farmBoardPort);
                    if (_deviceInfoViewModel.TotalElectornDevices.ContainsKey(farmBoardPort.MesDeviceId))
                    {
                        _deviceInfoViewModel.TotalElectornDevices.Remove(farmBoardPort.MesDeviceId);
                    }
                }

                return true;
            }

            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        ///     清除全部
        /// </summary>
        /// <returns></returns>
        public override bool Clear()
        {
            try
            {
                // Each row goes through Remove, so every cleared row also leaves the shared map;
                // the loop walks a copy of the row list.
                foreach (var item in ChildViewModels.ToList())
                {
                    Remove(item);
                }

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        ///     加载数据
        /// </summary>
        public override void LoadModel()
        {
            var dics = Model as Dictionary<string, ElectornDevice>;
            if (dics == null)
            {
                Logger.Info("Model is Null");
                return;
            }

            // An empty dictionary yields no rows.
            if (dics.Count > 0)
            {
                foreach (var item in dics)
                {

                    // A link already recorded in TotalElectornDevices overrides the MELLARIADeviceId
                    // stored in this dictionary, so a row shows the last saved link.
                    if (_deviceInfoViewModel.TotalElectornDevices.ContainsKey(item.Key))
                    {
                        item.Value.MELLARIADeviceId = _deviceInfoViewModel.TotalElectornDevices[item.Key].MELLARIADeviceId;
                    }
                    // Each row receives the dictionary's own ElectornDevice object as its model,
                    // so saving a row writes into that same object.
                    var deviceItem = new ElectornDeviceItemViewModel(item.Value, _deviceInfoViewModel);
                    AddChild(deviceItem);
                }
            }
        }

        /// <summary>
        ///     保存数据
        /// </summary>
        public override void SaveModel()
        {
            var dics = Model as Dictionary<string, ElectornDevice>;
            if (dics == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            //先清空字典  后面重新添加
            dics.Clear();
            // Each row saves before its model is read, so the key and link used below reflect the
            // grid's current edits.
            if (ChildViewModels?.Count > 0)
            {
                foreach (var baseViewModel in ChildViewModels)
                {
                    baseViewModel.SaveModel();
                    var varItem = baseViewModel.Model as ElectornDevice;
                    if (varItem != null)
                    {
                        // Rows are keyed by MesDeviceId; when two rows share one, only the first
                        // is kept in the dictionary.
                        if (!dics.ContainsKey(varItem.MesDeviceId))
                        {
                            dics.Add(varItem.MesDeviceId, varItem);
                        }

                        if (!string.IsNullOrWhiteSpace(varItem.MELLARIADeviceId) &&
                            !_deviceInfoViewModel.TotalElectornDevices.ContainsKey(varItem.MesDeviceId))
                        {
                            _deviceInfoViewModel.TotalElectornDevices.Add(varItem.MesDeviceId, varItem);
                        }

                        // Keeps TotalElectornDevices holding only linked devices: a non-blank
                        // MELLARIADeviceId is added or copied over, and a blank one removes the entry.
                        if (!string.IsNullOrWhiteSpace(varItem.MELLARIADeviceId))
                        {
                            if (!_deviceInfoViewModel.TotalElectornDevices.ContainsKey(varItem.MesDeviceId))
                            {
                                _deviceInfoViewModel.TotalElectornDevices.Add(varItem.MesDeviceId, varItem);
                            }
                            else
                            {
                                // For an entry that already exists, only the link is copied; the
                                // stored object's other fields are left as they were.
                                _deviceInfoViewModel.TotalElectornDevices[varItem.MesDeviceId].MELLARIADeviceId =
                                    varItem.MELLARIADeviceId;
                            }
                        }
                        else
                        {
                            // A blank link removes the entry. For example, after ClearArgs and a
                            // save, that MES device no longer blocks another row from choosing the
                            // same project device.
                            if (_deviceInfoViewModel.TotalElectornDevices.ContainsKey(varItem.MesDeviceId))
                            {
                                _deviceInfoViewModel.TotalElectornDevices.Remove(varItem.MesDeviceId);
                            }
                        }
                    }
                }
            }
        }
    }
}
