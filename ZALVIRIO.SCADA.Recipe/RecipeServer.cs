/*
 * Runs the recipe module. Load reads the root recipe group from a JSON file, and SaveAs writes it
 * back. The constructor creates the RecipeCommand bound to this server, and the lifecycle methods
 * only update the running flag and status.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Repository;

namespace ZALVIRIO.SCADA.Recipe
{
    /// <summary>
    /// 配方模块：模块文件保存根配方组 "Recipe"，配方全名为 "Recipe.&lt;组&gt;.&lt;配方&gt;"
    /// </summary>
    public class RecipeServer : Runner
    {
        public RecipeServer()
        {
            Name = "RecipeServer";
            Command = new RecipeCommand(this);
        }

        /// <summary>
        /// Until Load runs, the root is an empty group named "Recipe", the first segment of every
        /// recipe's full name.
        /// </summary>
        public RecipeGroup RootGroup { get; set; } = new RecipeGroup { Name = "Recipe" };

        /// <summary>
        /// A missing or unreadable file leaves an empty root group.
        /// </summary>
        public override bool Load(string fileName)
        {
            FileName = fileName;
            Repository = new JsonRepository(fileName);
            // The model is read as a RecipeGroup; anything else falls back to a new empty root,
            // and Load still returns true.
            Repository.Load(typeof(RecipeGroup));
            RootGroup = Repository.Model as RecipeGroup ?? new RecipeGroup { Name = "Recipe" };
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            return Save(fileName, RootGroup);
        }

        public override bool Init()
        {
            Status = ControllerStatus.Normal;
            return true;
        }

        public override bool Start()
        {
            IsRunning = true;
            Status = ControllerStatus.Running;
            return true;
        }

        public override bool Stop()
        {
            IsRunning = false;
            Status = ControllerStatus.Stopped;
            return true;
        }

        public override bool Exit()
        {
            // Exit does the same as Stop.
            return Stop();
        }
    }
}
