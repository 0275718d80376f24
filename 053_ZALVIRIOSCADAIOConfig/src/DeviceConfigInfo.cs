using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Common.Log;

namespace ZALVIRIO.SCADA.IOConfig
{
    /// <summary>
    /// 驱动的配置信息：各配置界面的类型名称（"类型全名,程序集.dll"）
    /// </summary>
    public abstract class DeviceConfigInfo
    {
        /// <summary>
        /// 设备配置界面类型名称
        /// </summary>
        public abstract string ProtocolType { get; set; }

        /// <summary>
        /// 测点配置界面类型名称
        /// </summary>
        public abstract string IOTagConfigType { get; set; }

        /// <summary>
        /// 本地通道配置界面类型名称
        /// </summary>
        public abstract string LocalChannelType { get; set; }

        /// <summary>
        /// 远程通道配置界面类型名称
        /// </summary>
        public abstract string RemoteChannelType { get; set; }

        /// <summary>
        /// 创建ProtocolType所指的设备配置界面，args为界面构造函数的参数（设备）
        /// </summary>
        public UserControl GetDeviceView(params object[] args)
        {
            Type type = GetViewType(ProtocolType);
            if (type == null)
            {
                Logger.Error("无法找到设备配置界面 " + ProtocolType);
                return null;
            }
            return Activator.CreateInstance(type, args) as UserControl;
        }

        /// <summary>
        /// 创建IOTagConfigType所指的寄存器浏览界面；驱动没有时为null
        /// </summary>
        public IRegisterBrowser GetRegisterBrowser()
        {
            Type type = GetViewType(IOTagConfigType);
            return type == null ? null : Activator.CreateInstance(type) as IRegisterBrowser;
        }

        /// <summary>
        /// 已加载的同名程序集优先，其次按程序集名加载，最后加载程序目录下的文件
        /// </summary>
        private static Type GetViewType(string typeAndAssembly)
        {
            if (string.IsNullOrWhiteSpace(typeAndAssembly))
            {
                return null;
            }
            string[] parts = typeAndAssembly.Split(',');
            string typeName = parts[0].Trim();
            if (parts.Length < 2)
            {
                return Type.GetType(typeName);
            }
            string fileName = parts[1].Trim();
            if (!fileName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
            {
                fileName += ".dll";
            }
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => !a.IsDynamic && string.Equals(a.ManifestModule.Name, fileName, StringComparison.OrdinalIgnoreCase));
            if (assembly == null)
            {
                try
                {
                    assembly = Assembly.Load(Path.GetFileNameWithoutExtension(fileName));
                }
                catch (FileNotFoundException)
                {
                    string path = Path.Combine(AppContext.BaseDirectory, fileName);
                    assembly = File.Exists(path) ? Assembly.LoadFrom(path) : null;
                }
            }
            return assembly?.GetType(typeName);
        }
    }
}
