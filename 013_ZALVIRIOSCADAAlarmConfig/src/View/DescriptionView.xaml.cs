/*
 * Builds an alarm UI module as a WPF user control that keeps the root alarm group of an alarm
 * server. The server-taking constructor sets the module Id from the type's full name, sets the
 * display name, loads the XAML and then hands the server to Init. Init reads only its first
 * argument, and Dispose runs through Close.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.UICore;

namespace ZALVIRIO.SCADA.AlarmConfig.View
{
    /// <summary>
    /// DescriptionView.xaml 的交互逻辑
    /// </summary>
    public partial class DescriptionView : UserControl, IUIModule
    {
        #region IUIModule
        /// <summary>
        /// IUIModule.模块Id（唯一不重复，跟系统标示每个模块的唯一性）
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// IUIModule.模块显示名称
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// 报警组
        /// </summary>
        private AlarmGroup _alarmGroup;

        /// <summary>
        /// IUIModule.ProjectPath
        /// </summary>
        public string ProjectPath
        {
            get
            {
                return null;
            }

        }
        #endregion

        /// <summary>
        /// Only the XAML is loaded here, so Id, DisplayName and the alarm group stay unset until
        /// set elsewhere or Init is called.
        /// </summary>
        public DescriptionView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="alarmServer"></param>
        public DescriptionView(AlarmServer alarmServer)
        {
            //模块唯一标示
            this.Id = "SCADA_" + typeof(DescriptionView).FullName;
            this.DisplayName = "报警";

            InitializeComponent();

            // The server goes in as the single Init argument, so it arrives as paramers[0].
            Init(alarmServer);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="paramers">控件初始化参数</param>
        public void Init(params object[] paramers)
        {
            // A null, empty or null-first argument list returns early and keeps any group already
            // stored.
            if (paramers == null || paramers.Length == 0 || paramers[0] == null)
            {
                return;
            }
            // The as cast gives null for an argument of another type, which leaves the group
            // unchanged instead of throwing.
            AlarmServer alarmServer = paramers[0] as AlarmServer;
            if (alarmServer != null)
                _alarmGroup = alarmServer.AlarmManager.RootGroup;
        }

        /// <summary>
        /// 关闭模块、资源清理等
        /// </summary>
        public void Close()
        {
            
        }

        public void Dispose()
        {
            // Disposal takes the same path as closing the module.
            Close();
        }
    }
}
