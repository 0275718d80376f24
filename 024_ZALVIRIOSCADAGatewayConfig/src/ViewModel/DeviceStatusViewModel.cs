/*
 * Represents one row of a device status grid. Each property setter raises a change notification
 * only when the value actually differs. The CustomDatagridCol attributes give each displayed
 * column its header text, binding path and language resource key. Construction stores the owning
 * GatewayViewModel and then calls LoadModel, which gives the row a generated Name. SaveModel
 * writes nothing back and CheckNameValid accepts any name, so a row only holds what callers assign
 * to it. StartEventArgs is the payload of the row's EnableEvent and pairs a boolean flag with the
 * row it concerns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;

using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Gateway;
using Microsoft.Win32;

namespace ZALVIRIO.SCADA.GatewayConfig.ViewModel
{
    public class DeviceStatusItemViewModel : BaseCustomDataGridRow
    {
        /// <summary>
        /// Unlike the properties below, EboxIP carries no CustomDatagridCol attribute, so it is not
        /// declared as a grid column; it only travels with the row.
        /// </summary>
        private string _eboxIP;
        /// <summary>
        /// 逻辑网关下的IP，以免出现IP变换导致的无法查询到设备的错误
        /// </summary>
        public string EboxIP
        {
            get { return _eboxIP; }
            set
            {
                // Comparing before assigning means that setting an identical value raises no
                // PropertyChanged. Every setter in this class follows the same pattern.
                if (_eboxIP != value)
                {
                    _eboxIP = value;
                    this.OnPropertyChanged(nameof(EboxIP));
                }
            }
        }

        /// <summary>
        /// Handlers receive a StartEventArgs that carries the Start flag together with the row it
        /// applies to.
        /// </summary>
        public event EventHandler<StartEventArgs> EnableEvent;

        private string _gatewayName;
        [CustomDatagridCol(ColumnType.Text, "名称", "GatewayName", LanguageSourceKey = "Name")]
        public string GatewayName
        {
            get { return _gatewayName; }
            set
            {
                if (_gatewayName != value)
                {
                    _gatewayName = value;
                    this.OnPropertyChanged(nameof(GatewayName));
                }
            }
        }
        /// <summary>
        /// The field is named _name, but it backs DeviceName. It is separate from the inherited
        /// Name property that LoadModel assigns.
        /// </summary>
        private string _name;
        [CustomDatagridCol(ColumnType.Text, "设备路径", "DeviceName", LanguageSourceKey = "DevicePath")]
        public string DeviceName
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    this.OnPropertyChanged(nameof(DeviceName));
                }
            }
        }
        private string _deviceType;
        [CustomDatagridCol(ColumnType.Text, "设备类型", "DeviceType", LanguageSourceKey = "DeviceType")]
        public string DeviceType
        {
            get { return _deviceType; }
            set
            {
                if (_deviceType != value)
                {
                    _deviceType = value;
                    this.OnPropertyChanged(nameof(DeviceType));
                }
            }
        }
        private bool _enable;
        /// <summary>
        /// The value is a bool, but the attribute declares the column as ColumnType.Text.
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "是否启用", "Enable", LanguageSourceKey = "Enable")]
        public bool Enable
        {
            get { return _enable; }
            set
            {
                if (_enable != value)
                {
                    _enable = value;
                    this.OnPropertyChanged(nameof(Enable));
                }
            }
        }
        private string _deviceStatus;
        [CustomDatagridCol(ColumnType.Text, "设备工作状态", "DeviceStatus", LanguageSourceKey = "DeviceWorkStatus")]
        public string DeviceStatus
        {
            get { return _deviceStatus; }
            set
            {
                if (_deviceStatus != value)
                {
                    _deviceStatus = value;
                    this.OnPropertyChanged(nameof(DeviceStatus));
                }
            }
        }
        private string _channelStatus;
        [CustomDatagridCol(ColumnType.Text, "通道工作状态", "ChannelStatus", LanguageSourceKey = "ChannelWorkStatus")]
        public string ChannelStatus
        {
            get { return _channelStatus; }
            set
            {
                if (_channelStatus != value)
                {
                    _channelStatus = value;
                    this.OnPropertyChanged(nameof(ChannelStatus));
                }
            }
        }
        private string _channelInfo;
        [CustomDatagridCol(ColumnType.Text, "通道参数", "ChannelInfo", LanguageSourceKey = "ChannelParameter")]
        public string ChannelInfo
        {
            get { return _channelInfo; }
            set
            {
                if (_channelInfo != value)
                {
                    _channelInfo = value;
                    this.OnPropertyChanged(nameof(ChannelInfo));
                }
            }
        }
        private string _deviceInfo;
        [CustomDatagridCol(ColumnType.Text, "设备参数", "DeviceInfo", LanguageSourceKey = "DeviceParameter")]
        public string DeviceInfo
        {
            get { return _deviceInfo; }
            set
            {
                if (_deviceInfo != value)
                {
                    _deviceInfo = value;
                    this.OnPropertyChanged(nameof(DeviceInfo));
                }
            }
        }
        private long _iOTagCount;
        /// <summary>
        /// IOTagCount is the only column in this class flagged isNumberCol, matching its long
        /// value.
        /// </summary>
        [CustomDatagridCol(ColumnType.Text, "IO点数", "IOTagCount", isNumberCol = true, LanguageSourceKey = "IOPoints")]
        public long IOTagCount
        {
            get { return _iOTagCount; }
            set
            {
                if (_iOTagCount != value)
                {
                    _iOTagCount = value;
                    this.OnPropertyChanged(nameof(IOTagCount));
                }
            }
        }
        private string _description;
        [CustomDatagridCol(ColumnType.Text, "描述", "Description", LanguageSourceKey = "Description")]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                    this.OnPropertyChanged(nameof(Description));
                }
            }
        }
        /// <summary>
        /// The gateway reference is stored before LoadModel runs, so LoadModel and later callers
        /// can reach the owning gateway.
        /// </summary>
        public DeviceStatusItemViewModel(GatewayViewModel gatewayViewModel)
        {
            this.GatewayViewModel = gatewayViewModel;
            LoadModel();
        }
        /// <summary>
        /// The auto-property has no initializer, so it stays false unless a caller or the base
        /// class sets it.
        /// </summary>
        protected override bool IsModelMap { get; set; }
        public GatewayViewModel GatewayViewModel { get; set; }
        public override void LoadModel()
        {
            // The row's identity comes from a generated identifier wrapped as "Dev_" + id +
            // "_Dev". It does not depend on DeviceName or GatewayName, so changing either leaves
            // Name as it is.
            this.Name = "Dev_" + GenerateUid.GenerateGuid().ToString() + "_Dev";
        }
        /// <summary>
        /// Nothing is persisted from here; edits remain only in this row's properties.
        /// </summary>
        public override void SaveModel()
        {
        }
        /// <summary>
        /// CheckNameValid returns true for any input, including null or empty, so name validation
        /// never rejects a row.
        /// </summary>
        protected override bool CheckNameValid(string name)
        {
            return true;
        }
    }

    /// <summary>
    /// StartEventArgs is the argument type of EnableEvent.
    /// </summary>
    public class StartEventArgs : EventArgs
    {
        public bool Start { get; set; }
        public DeviceStatusItemViewModel Item { get; set; }
    }
}
