/*
 * Maps each HMI storage location onto paths under two roots: a web root that holds the system
 * gallery, and a content root that holds global settings and per-project folders. It also creates
 * the base folders. SetCurrentProjectPath moves the content root to an HMI subfolder of a chosen
 * path and then rebuilds the base folders, so path getters called afterwards point into the new
 * location. The class also builds a view tree by walking a folder, reads and writes that tree as
 * JSON, and inserts items into lists by their position among filtered items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using HMIServer.Models;
namespace HMIServer.Servers
{
    public class DirectoryProvider
    {
        /// <summary>
        /// Shared by all instances; it guards only the assignment of the project path and content
        /// root in SetCurrentProjectPath.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Static, so the last path set by any instance is what every reader sees; it is null until
        /// SetCurrentProjectPath runs.
        /// </summary>
        public static String CurrentProjectPath { get; private set; }

        /// <summary>
        /// Content root under which the global config and project folders live; it is not readonly
        /// because switching project replaces it.
        /// </summary>
        private String _hmi_content;
        private readonly string _hmi_root;

        public DirectoryProvider( IWebHostEnvironment env, string hmiRoot, string hmiContentDir)
        {
            // Falls back to the host's web root when the configured folder is missing on disk.
            this._hmi_root = Directory.Exists(hmiRoot) ? hmiRoot : env.WebRootPath;
            // A null, empty or whitespace content directory selects the per-OS default below.
            this._hmi_content = string.IsNullOrWhiteSpace(hmiContentDir) ? this.GetDefaultHMIContentDir() : hmiContentDir;
        }

        public bool SetCurrentProjectPath(string path)
        {
            lock (_lock)
            {
                DirectoryProvider.CurrentProjectPath = path;
                // E.g. path /data/p1 makes the content root /data/p1/HMI, which every project and
                // global path getter then builds on.
                _hmi_content = System.IO.Path.Combine(DirectoryProvider.CurrentProjectPath, "HMI");
            }
			// Runs outside the lock, after the new root is set, so the base folders are created
			// under the new location; the method returns true in every case.
			CheckAndCreateInitDirectory();


			Console.WriteLine("switch project path:" + path);

            return true;
        }


        /// <summary>
        /// linux:/HMIServer-Files
        /// windows:C:\HMIServer Files
        /// </summary>
        private string GetDefaultHMIContentDir()
        {
            // Any platform other than Linux takes the Windows-style path.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return "/HMIServer-Files";
            }
            else
            {
                return "C:\\HMIServer Files";
            }
        }

        public string GetWebRootDir()
        {
            return this._hmi_root;

        }



        public string GetSystemGalleryDir()
        {
            // The gallery sits under the web root, not the content root, so switching project does
            // not move it.
            return System.IO.Path.Combine(GetWebRootDir(),"gallery");
        }


		public string GetGlobalConfigDir()
		{
			return System.IO.Path.Combine(this._hmi_content, "global");
		}

		public string GetGlobalFilePath()
        {
            return System.IO.Path.Combine(GetGlobalConfigDir(), "global.json");
        }


        public string GetGlobalUserPath()
        {
            return System.IO.Path.Combine(GetGlobalConfigDir(), "user.json");
        }


		public string GetHMIProjectsRootDir()
		{
			return this._hmi_content;
		}


		/// <summary>
		/// 返回项目的内容根目录
		/// </summary>
		/// <param name="project"></param>
		/// <returns></returns>
		public string GetHMIProjectDir(string project)
        {
            return System.IO.Path.Combine(this._hmi_content, project);
        }

        /// <summary>
        /// /xxx/config/tree.json
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public string GetProjectViewTreeFilePath(string project)
        {
            return System.IO.Path.Combine(GetHMIProjectDir(project), "config", "tree.json");
        }
        /// <summary>
        /// /xxx/config/local-datasource.json
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public string GetProjectLocalDataSourceFilePath(string project)
        {
            return System.IO.Path.Combine(GetHMIProjectDir(project), "config", "local-datasource.json");
        }

        /// <summary>
        /// /xxx/config/info.json
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public string GetProjectInfoPath(string project)
        {
            return System.IO.Path.Combine(GetHMIProjectDir(project), "config", "info.json");
        }
        public string GetProjectLocalTopicsPath(string project)
        {
            return System.IO.Path.Combine(GetHMIProjectDir(project), "config", "local-topics.json");
        }
        public string GetProjectAPIProxyConfigPath(string project)
        {
            // Goes through GetProjectConfigDir, which gives the same config folder that the
            // sibling getters build by combining the segments directly.
            return System.IO.Path.Combine(this.GetProjectConfigDir(project), "api-proxy.json");
        }

        /// <summary>
        /// "/xxx/script"
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public string GetProjectScriptDir(string project)
        {
            return System.IO.Path.Combine(GetHMIProjectDir(project), "script");
        }
        /// <summary>
        /// xxx/image
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public string GetProjectImagesDir(string project)
        {
            return System.IO.Path.Combine(GetHMIProjectDir(project), "image");
        }

        /// <summary>
        /// /xxx/layout
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public string GetProjectLayoutsDir(string project)
        {
            return System.IO.Path.Combine(GetHMIProjectDir(project), "layout");
        }

        public string GetProjectLayoutsConfigPath(string project)
        {
            return System.IO.Path.Combine(GetHMIProjectDir(project), "config", "layout.json");
        }

        /// <summary>
        /// "/xxx/view"
        /// </summary>
        /// <param name="project"></param>
        /// <returns></returns>
        public string GetProjectViewsDir(string project)
        {
            return System.IO.Path.Combine(GetHMIProjectDir(project), "view");
        }

        public string GetProjectConfigDir(string project)
        {
            return System.IO.Path.Combine(GetHMIProjectDir(project), "config");
        }

        public string GetProjectConfigDataSourcesPath(string project)
        {
            return System.IO.Path.Combine(GetProjectConfigDir(project),"data-sources.json");
        }

        public string GetProjectConfigSettingsPath(string project)
        {
            return System.IO.Path.Combine(GetProjectConfigDir(project), "settings.json");
        }
        /// <summary>
        /// 检查并创建必要的文件夹
        /// </summary>
        public void CheckAndCreateInitDirectory()
        {
            // CreateDirectory does nothing for folders that already exist, so repeated calls, such
            // as one on every project switch, leave existing content alone.
            Directory.CreateDirectory(this._hmi_content);



            Directory.CreateDirectory(GetSystemGalleryDir());
            // An empty project name makes GetHMIProjectDir return the content root itself, so
            // config, image, view and layout are created directly under the root.
            Directory.CreateDirectory(GetProjectConfigDir(""));
            Directory.CreateDirectory(this.GetProjectImagesDir(""));
            Directory.CreateDirectory(this.GetProjectViewsDir(""));
            Directory.CreateDirectory(this.GetProjectLayoutsDir(""));
        }



        /// <summary>
        /// 生成tree
        /// </summary>
        /// <param name="viewPath"></param>
        /// <returns></returns>
        public ViewGroupNode GenerateViewTree(string viewPath)
        {
            // Walks the folder depth-first using an explicit stack instead of recursion; the
            // root's PhysicalPath is the folder passed in, and its name is fixed as root.
            var rootViewGroup = new ViewGroupNode() { Name = "root", PhysicalPath = viewPath };
            var groups = new Stack<ViewGroupNode>();
            groups.Push(rootViewGroup);
            while (groups.Count > 0)
            {
                var viewGroup = groups.Pop();

                var physicalPath = viewGroup.PhysicalPath;
                #region 处理节点
                // Each file becomes a leaf that holds only its file name, with no path.
                var files = Directory.GetFiles(physicalPath);
                foreach (var file in files)
                {
                    // Child lists are created lazily, so a folder with no files or no subfolders
                    // leaves that list null.
                    if (viewGroup.ChildrenNodes == null)
                    {
                        viewGroup.ChildrenNodes = new List<ViewNode>();
                    }
                    viewGroup.ChildrenNodes.Add(new ViewNode() { Name = System.IO.Path.GetFileName(file) });
                }
                #endregion
                #region 处理组
                var dirs = Directory.GetDirectories(physicalPath);
                foreach (var dir in dirs)
                {
                    if (viewGroup.ChildrenGroupNodes == null)
                    {
                        viewGroup.ChildrenGroupNodes = new List<ViewGroupNode>();
                    }
                    var b = new ViewGroupNode() { Name = System.IO.Path.GetFileName(dir), PhysicalPath = dir };
                    viewGroup.ChildrenGroupNodes.Add(b);
                    // Each subfolder is attached to its parent before being pushed, so the pop
                    // order changes only when it is scanned, not where it sits in the tree; child
                    // order follows what GetFiles and GetDirectories return.
                    groups.Push(b);

                }

                #endregion
            }
            return rootViewGroup;
        }
		/// <summary>
		/// Initially signaled and static, so it acts as a gate that lets one WriteViewsTree at a
		/// time write, across all instances and projects; a waiting thread blocks rather than
		/// yielding.
		/// </summary>
		static AutoResetEvent autoReset = new AutoResetEvent(true);
        /// <summary>
        /// 读取视图目录树节点,不存在的话返回根节点
        /// </summary>
        /// <returns></returns>
		public async Task<ViewGroupNode> ReadViewsTree(string project)
        {
            // A missing file gives an empty root group; a file holding JSON null deserializes to
            // null and is returned as is.
            var viewTreeFilePath = GetProjectViewTreeFilePath(project);
            if (File.Exists(viewTreeFilePath))
            {
                var json = await File.ReadAllTextAsync(viewTreeFilePath);

                var viewsConfig = JsonSerializer.Deserialize<ViewGroupNode>(json);
                return viewsConfig;
            }
            else
            {
                return new ViewGroupNode() { Name = "root" };
            }
        }

        /// <summary>
        /// 保存视图树
        /// </summary>
        /// <param name="project"></param>
        /// <param name="viewGroupNode"></param>
        /// <returns></returns>
        public async Task WriteViewsTree(string project, ViewGroupNode viewGroupNode)
        {
            var json = JsonSerializer.Serialize(viewGroupNode);
            // Serializing first keeps the gate held only for the file write; the finally releases
            // it whether the write succeeds or throws, otherwise every later write would block
            // forever.
            autoReset.WaitOne();
            try
            {
                await File.WriteAllTextAsync(GetProjectViewTreeFilePath(project), json);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                autoReset.Set();

            }
          
        }

        /// <summary>
        /// 在集合中插入item
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="items"></param>
        /// <param name="func"></param>
        /// <param name="newItem"></param>
        /// <param name="index"></param>
        public void Insert<T>(List<T> items, Func<T, bool> func, T newItem, int index)
        {
            // trueIndex counts the matching items seen so far and starts at -1, so the first match
            // is position 0; trueOldIndex defaults to Count, so an index with no matching position
            // appends.
            var trueIndex = -1;
            var trueOldIndex = items.Count;
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];

                // A null filter counts every item, which makes index a plain list position.
                if (func == null || func(item))
                {
                    trueIndex++;

                    if (index == trueIndex)
                    {
                        trueOldIndex = i;
                        break;
                    }
                }
            }
            // E.g. items [a,b,c,d] with a filter matching b and d, and index 1: b is match 0 and d
            // is match 1 at i=3, so newItem lands before d. Index 0 would place it before b, while
            // index 2 or any negative index appends it at the end.
            items.Insert(trueOldIndex, newItem);


        }
    }
}
