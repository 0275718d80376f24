/*
 * Workbench module view for device descriptions. The constructors set its module Id and display
 * name, build the XAML and pass any IOLinkServer to Init. Init keeps that server's DAQManager for
 * the view.
 */
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Common;
using System.Windows.Controls.Primitives;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.IOConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.IOConfig.View
{
    /// <summary>
    /// DeviceDescriptionView.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceDescriptionView : UserControl, IUIModule
    {
        /// <summary>
        /// Forwards null, so Init returns early and no DAQManager is stored.
        /// </summary>
        public DeviceDescriptionView() : this(null)
        {
        }

        /// <summary>
        /// 创建DeviceDescriptionView对象。
        /// </summary>
        /// <param name="ioLinkServer">创建视图的同时，加载指定的IO连接信息。传入单参数函数的原因是数据中心可以基于此函数创建视图</param>
        public DeviceDescriptionView(IOLinkServer ioLinkServer)
        {
            // The Id is a fixed prefix plus the full type name, so every instance of this view
            // reports the same Id.
            this.Id = "SCADA_" + typeof (DeviceDescriptionView).FullName;
            this.DisplayName = "设备描述";
            InitializeComponent();
            Init(new object[] { ioLinkServer });
        }

        private DAQManager _daqManager;
        /// <summary>
        /// 设置MdiParentWindow的视图ID值
        /// </summary>
        public string Id { get; set;}
        public string DisplayName { get; set;}
        /// <summary>
        /// 数据中心项目的DB文件路径
        /// </summary>
        public string ProjectPath { get; }
        public void Init(object[] paramers)
        {
            // A null or empty array or a null first element is ignored. A first element that is
            // not an IOLinkServer is also skipped by the as-cast below.
            if (paramers == null || paramers.Length == 0 || paramers[0] == null) return;

            var ioLinkServer = paramers[0] as IOLinkServer;
            if (ioLinkServer != null)
            {
                _daqManager = ioLinkServer.DAQManager;
            }
        }

        public void Close()
        {
        }
        #region 实现生命周期接口
        /// <summary>
        /// Dispose only delegates to Close, which does nothing here.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        #endregion
    }
}
