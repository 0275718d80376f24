/*
 * Keeps the configured resources (contacts, email, SMS, database connections and MES settings) as
 * one tree under RootGroup and runs them as a module. Load reads the tree from a JSON file through
 * JsonRepository, or builds a default tree when none is read, and always links the root back to
 * this server. SaveAs writes whatever RootGroup currently holds, so Load or an assignment must set
 * it first. Start, Stop and Exit only switch IsRunning, and Init only sets the status.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.Resource
{
    /// <summary>
    /// 资源模块：联系人、邮箱、短信、数据库连接和MES资源，保存在模块文件中，供其它模块按全名引用
    /// </summary>
    public class ResourceServer : Runner
    {
        public ResourceServer()
        {
            // The command object is bound to this instance at construction, before Init or Load
            // has run.
            Command = new ResourceCommand(this);
        }

        /// <summary>
        /// The type name with the module file name identifies this runner; assigned values are
        /// ignored.
        /// </summary>
        public override string ClassType
        {
            // The full type name, a comma and the assembly's module file name; it is rebuilt on
            // every read, so it never depends on stored data.
            get => typeof(ResourceServer).FullName + "," + typeof(ResourceServer).Assembly.ManifestModule.Name;
            set { }
        }

        /// <summary>
        /// 资源根组
        /// </summary>
        public ResourceGroup RootGroup { get; set; }

        public override bool Init()
        {
            // No setup happens here, and the result is always true.
            Status = ControllerStatus.Normal;
            return true;
        }

        /// <summary>
        /// A missing or unreadable file gives the root group with its five empty groups.
        /// </summary>
        public override bool Load(string fileName)
        {
            FileName = fileName;
            // Each Load replaces the repository, so nothing from a previously loaded file is kept.
            Repository = new JsonRepository(fileName);
            Repository.Load(typeof(ResourceGroup));
            // The as-cast also sends a model of any other type to the default tree.
            RootGroup = Repository.Model as ResourceGroup ?? CreateRootGroup();
            // Set after both branches so that the loaded tree and the default tree each get this
            // server as parent.
            RootGroup.Parent = this;
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            // The new repository is bound to fileName and the current RootGroup, so from here on
            // Repository points at the new file.
            Repository = new JsonRepository(fileName, RootGroup, isIgnoreEmptyVal: false);
            Repository.Save();
            return true;
        }

        public override bool Start()
        {
            Logger.Info("ResourceServer 模组启动");
            IsRunning = true;
            return true;
        }

        public override bool Stop()
        {
            IsRunning = false;
            return true;
        }

        public override bool Exit()
        {
            // Exit only stops the module and reports Stop's result.
            return Stop();
        }

        /// <summary>
        /// 新模块的资源根组：联系人组在前（配置界面按此顺序保存联系人树）
        /// </summary>
        private static ResourceGroup CreateRootGroup()
        {
            var root = new ResourceGroup { Name = "Resource" };
            root.ResourceGroups.Add(new ContactGroup { Name = "Contact" });
            root.ResourceGroups.Add(new EmailResourceGroup { Name = "Email" });
            root.ResourceGroups.Add(new SMSResourceGroup { Name = "SMS" });
            root.ResourceGroups.Add(new ConnectionStrResourceGroup { Name = "Database" });
            root.ResourceGroups.Add(new MesConfigGroup { Name = "MESConfig" });
            return root;
        }
    }
}
