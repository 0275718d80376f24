using System.Linq;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.IOCore.Config;

namespace ZALVIRIO.SCADA.IOConfig
{
    /// <summary>
    /// 按设备类型（驱动名称）找驱动的配置信息
    /// </summary>
    public static class DeviceInfoHelper
    {
        /// <summary>
        /// 已安装驱动中名为deviceType的驱动描述文件的DevType所指的配置信息；找不到时为null
        /// </summary>
        public static DeviceConfigInfo GetDeviceConfigInfo(string deviceType)
        {
            IODriveInfo ioDriveInfo = IODriveInfo.GetAllDrives().FirstOrDefault(d => d.Name == deviceType);
            if (ioDriveInfo == null)
            {
                Logger.Warn("没有安装驱动【" + deviceType + "】");
                return null;
            }
            JsonRepository jsonRepository = new JsonRepository(ioDriveInfo.FilePath);
            jsonRepository.Load(typeof(DriveInfo));
            DriveInfo driveInfo = jsonRepository.Model as DriveInfo;
            if (driveInfo == null)
            {
                Logger.Warn("驱动描述文件【" + ioDriveInfo.FilePath + "】读取失败");
                return null;
            }
            return CreateInstanceHelper.CreateInstance<DeviceConfigInfo>(driveInfo.DevType);
        }
    }
}
