/*
 * Runs the custom event module. Init sets the status to disconnected and registers the event with
 * the bus. Load creates the script command object and reads the JSON file into a CustomEventGroup
 * tree, which becomes the root; SaveAs writes that root back out. Start and Stop do nothing and
 * return true, so Exit returns true whether or not the runner was running.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Repository;
using System.Reflection;
using ZALVIRIO.SCADA.Common.Script;


namespace ZALVIRIO.SCADA.CustomEvent
{
    /// <summary>
    /// 自定义事件服务
    /// </summary>
    public class CustomEventServer : Runner
    {

        #region IController contract
        /// <summary>
        ///   服务端类类型
        /// </summary>
        public override string ClassType
        {
            // Built as "namespace.type,module file name", for example
            // "ZALVIRIO.SCADA.CustomEvent.CustomEventServer,<dll name>". The setter ignores its
            // value so the identifier cannot be overwritten.
            get { return typeof(CustomEventServer).FullName + "," + typeof(CustomEventServer).Assembly.ManifestModule.Name; }
            set { }
        }

        private CustomEventGroup _rootGroup;
        /// <summary>
        /// 根节点
        /// </summary>
        [Script(ScriptType = ScriptType.Property, VisibleLevel = VisibleLevel.Over)]
        public CustomEventGroup RootGroup
        {
            // When no file has been loaded, or the loaded model was not a group, a fresh empty
            // group named "CustomEvent" serves as the root.
            get { return _rootGroup ?? (_rootGroup = new CustomEventGroup {Name = RootName}); }
            set { _rootGroup = value; }
        }
         
        /// <summary>
        /// 事件模块名字
        /// </summary>
        public string MoudleName { get; set; } = "自定义事件";

        /// <summary>
        /// 自定义事件名称
        /// </summary>
        public string EventName { get; set; }

       
        /// <summary>
        /// 构造函数
        /// </summary>
        public CustomEventServer()
        {
            Name = "CustomEventServer";
            // Holds the same text as CustomEventHelper.EventTrigger, the constant that items use
            // when raising the event.
            EventName = "EventTrigger";
        }


        public string RootName
        {
            // Shares the constant EventResName, so a root created on demand is always named
            // "CustomEvent".
            get { return CustomEventGroup.EventResName; }
        }

        /// <summary>
        ///   退出
        /// </summary>
        /// <returns></returns>
        public override bool Exit()
        {
            // Stop is called only while the runner reports itself running.
            if (IsRunning)
            {
                Stop();
            }

            return true;
        }

        /// <summary>
        /// 命令定义
        /// </summary>
        [Script(ScriptType = ScriptType.Command, VisibleLevel = VisibleLevel.Over)]
        public CustEventCommand CustEventCommand { get; set; }


        /// <summary>
        /// 初始化
        /// </summary>
        public override bool Init()
        {
            Status = ControllerStatus.ControllerDisconnected;
            // The bus registration happens here, so Init must run before items are triggered for
            // the event to be known.
            CustomEventHelper.RegisterEvent();
            return true;
        }

        /// <summary>
        ///   加载自定义事件组
        /// </summary>
        /// <returns></returns>
        public override bool Load(string fileName)
        {
            // The command is created in Load rather than in the constructor, so the script command
            // stays null until a file has been loaded.
            CustEventCommand = new CustEventCommand(this, "CustEventCommand");
            FileName = fileName;
            Repository = new JsonRepository(FileName);
            Repository.Load(typeof(CustomEventGroup));
            // If the repository model is not a CustomEventGroup, the cast gives null, and the next
            // RootGroup read replaces it with an empty root.
            RootGroup = Repository.Model as CustomEventGroup;
            return true;
        }

        /// <summary>
        ///  将自定义事件组保存至文件
        /// </summary>
        /// <returns></returns>
        public override bool SaveAs(string fileName)
        {
            // Saves whatever root is current, which may be the empty group created on demand.
            return Save<CustomEventGroup>(fileName, RootGroup);
        }

        /// <summary>
        ///   启动
        /// </summary>
        /// <returns></returns>
        public override bool Start()
        {
            return true;
        }

        /// <summary>
        ///   停止
        /// </summary>
        /// <returns></returns> 
        public override bool Stop()
        {
            return true;
        }
        #endregion
    }
}
