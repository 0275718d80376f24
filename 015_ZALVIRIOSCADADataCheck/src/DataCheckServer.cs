/*
 * Runner that loads the check tree from a JSON file, exposes DataCheckCommand to scripts, and
 * starts or stops the tree. Load must run before Init and Start, since both use the
 * DataCheckManager that Load creates. Load also sets the manager's Parent, so the groups receive
 * this server on Start.
 */
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Command;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.Common.Script;
using System.IO;

namespace ZALVIRIO.SCADA.DataCheck
{
    public class DataCheckServer : Runner
    {
        /// <summary>
        /// The value, the type's full name plus its module file name, is computed on every read,
        /// and the setter discards assignments, so a loaded value never replaces it.
        /// </summary>
        public override string ClassType {
            get
            {
                return typeof(DataCheckServer).FullName + "," + typeof(DataCheckServer).Assembly.ManifestModule.Name;
            }
            set { } }

        public DataCheckManager DataCheckManager { get; set; }

        [Script(ScriptType = ScriptType.ScriptOnly, VisibleLevel = VisibleLevel.Normal)]
        public DataCheckCommand DataCheckCommand { get; set; }

        public override bool Exit()
        {
            if (IsRunning)
            {
                Stop();
            }
            return true;
        }

        public override bool Init()
        {
            Status = ControllerStatus.Normal;

            DataCheckManager.Init();

            DataCheckCommand = new DataCheckCommand(this, "DataCheckCommand");
            return true;
        }

        /// <summary>
        /// A missing file gives an empty manager. If the file's model is not a manager named
        /// DataCheckManager, the file is reloaded as a bare DataCheckGroup. When that succeeds, the
        /// group becomes the root and the file is saved again at once in manager form.
        /// </summary>
        public override bool Load(string fileName)
        {
            FileName = fileName;
            if (!File.Exists(fileName))
            {
                DataCheckManager = new DataCheckManager { Name = "DataCheckManager" };
            }
            else
            {
                Repository = new JsonRepository(FileName);
                Repository.Load(typeof(DataCheckManager));
                DataCheckManager = Repository.Model as DataCheckManager;
                if (DataCheckManager == null || DataCheckManager.Name != "DataCheckManager")
                {
                    DataCheckManager = new DataCheckManager { Name = "DataCheckManager" };
                    Repository.Load(typeof(DataCheckGroup));

                    DataCheckGroup DataCheckGroup = Repository.Model as DataCheckGroup;

                    if (DataCheckGroup != null)
                    {

                        DataCheckManager.RootGroup = DataCheckGroup;
                        DataCheckGroup.Parent = DataCheckManager;

                        Save();
                    }
                }
            }
            DataCheckManager.Parent = this;
            return true;
        }

        /// <summary>
        /// Repository is replaced by one bound to the new file, so later repository work uses that
        /// file; empty values are written out too.
        /// </summary>
        public override bool SaveAs(string fileName)
        {
            Repository = new JsonRepository(fileName, DataCheckManager, isIgnoreEmptyVal: false);
            Repository.Save();
            return true;
        }

        /// <summary>
        /// The manager is started before the IsRunning test, so a second call while running starts
        /// the tree again and then returns false.
        /// </summary>
        public override bool Start()
        {
            Logger.Info("DataCheckServer 模组启动");
            DataCheckManager.Start();
            if (IsRunning)
            {
                return false;
            }
            IsRunning = true;

            return true;
        }

        public override bool Stop()
        {
            Logger.Info("DataCheckServer 模组停止");
            // The group tree is stopped and the flag is cleared.
            DataCheckManager.Stop();
            IsRunning = false;
            return true;
        }

        public override bool Save()
        {
            return SaveAs(FullFileName);
        }

        public void Restart()
        {
            Stop();
            Start();
        }
    }
}
