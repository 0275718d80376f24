/*
 * Loads, saves and runs the data service module, whose JSON file holds the list of data links.
 * Load reads that list and SaveAs writes it. Before a run, AttachLinks makes sure a WebAPI link
 * heads the list and makes this runner the parent of each link. Start then starts only the links
 * whose config is enabled and marks the module running, while Stop stops every link and marks the
 * module stopped.
 */
using System.Linq;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Repository;
using ZALVIRIO.SCADA.DataService.WebAPI;

namespace ZALVIRIO.SCADA.DataService
{
    /// <summary>
    /// 数据链路列表（模块文件的内容）
    /// </summary>
    public class DataLinkGroup
    {
        public ObjectCollection<DataLinkGroup, DataLink> DataLinks { get; set; } = new ObjectCollection<DataLinkGroup, DataLink>();
    }

    /// <summary>
    /// 互联互通（数据服务）模块：启动已启用的数据链路，把关联变量按模板发布出去
    /// </summary>
    public class DataServer : Runner
    {
        public DataLinkGroup DataLinkGroup { get; set; } = new DataLinkGroup();

        /// <summary>
        /// A missing or unreadable file gives an empty list; the WebAPI link is always there.
        /// </summary>
        public override bool Load(string fileName)
        {
            FileName = fileName;
            Repository = new JsonRepository(fileName);
            Repository.Load(typeof(DataLinkGroup));
            // A file that gives no model leaves an empty list instead of null.
            DataLinkGroup = Repository.Model as DataLinkGroup ?? new DataLinkGroup();
            AttachLinks();
            return true;
        }

        public override bool SaveAs(string fileName)
        {
            Repository = new JsonRepository(fileName, DataLinkGroup, isIgnoreEmptyVal: false);
            Repository.Save();
            return true;
        }

        public override bool Init()
        {
            Status = ControllerStatus.Normal;
            return true;
        }

        public override bool Start()
        {
            // A second Start while running returns false and starts nothing twice.
            if (IsRunning)
            {
                return false;
            }
            Logger.Info("DataServer 模组启动");
            AttachLinks();
            // A link with no LinkConfig counts as disabled and is not started.
            foreach (var dataLink in DataLinkGroup.DataLinks.Where(l => l.LinkConfig?.Enable == true))
            {
                dataLink.Start();
            }
            IsRunning = true;
            Status = ControllerStatus.Running;
            return true;
        }

        public override bool Stop()
        {
            Logger.Info("DataServer 模组停止");
            // Stop is called on every link, enabled or not.
            foreach (var dataLink in DataLinkGroup.DataLinks)
            {
                dataLink.Stop();
            }
            IsRunning = false;
            Status = ControllerStatus.Stopped;
            return true;
        }

        public override bool Exit()
        {
            // The module is stopped only when it is running; otherwise Exit just returns true.
            return !IsRunning || Stop();
        }

        private void AttachLinks()
        {
            if (!DataLinkGroup.DataLinks.OfType<WebApiLink>().Any())
            {
                // Index 0 puts the WebAPI link first. It is added only when the list has none, so
                // calling this again does not duplicate it.
                DataLinkGroup.DataLinks.Insert(0, new WebApiLink());
            }
            foreach (var dataLink in DataLinkGroup.DataLinks)
            {
                dataLink.Parent = this;
            }
        }
    }
}
