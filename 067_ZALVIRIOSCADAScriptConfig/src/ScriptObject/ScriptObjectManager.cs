using System;
using System.Collections.Generic;
using System.Windows.Media;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.ScriptConfig.ScriptObject
{
    public enum ScriptObjectGroupType
    {
        Unknown,
        Group,
        Object,
        Property,
        Method
    }

    [Flags]
    public enum GetSet
    {
        Get = 1,
        Set = 2
    }

    public enum ImageType
    {
        Object,
        Method,
        Property
    }

    /// <summary>
    /// 脚本对象树的管理:项目对象按全名索引(RefObjects),其中有脚本成员的对象(ScriptObjects),及树节点
    /// </summary>
    public class ScriptObjectManager
    {
        private static ScriptObjectManager _instance;
        private static readonly object _lock = new object();

        public static ScriptObjectManager GetInstance()
        {
            lock (_lock)
            {
                return _instance ?? (_instance = new ScriptObjectManager());
            }
        }

        public Dictionary<string, ScriptObjectGroup> TreeNodes { get; set; }

        public ScriptObjectGroup TreeViewModel { get; set; }

        public Dictionary<string, object> RefObjects { get; private set; } = new Dictionary<string, object>();

        public Dictionary<string, ScriptObject> ScriptObjects { get; private set; } = new Dictionary<string, ScriptObject>();

        public static ImageSource GetImageSource(ImageType imageType)
        {
            switch (imageType)
            {
                case ImageType.Method:
                    return PythonEditControl.MethodImage;
                case ImageType.Property:
                    return PythonEditControl.PropertyImage;
                default:
                    return PythonEditControl.ObjectImage;
            }
        }

        /// <summary>
        /// 由项目对象重建索引和对象树,返回树的根节点
        /// </summary>
        public ScriptObjectGroup GetScriptTree()
        {
            LoadObjects();
            return new ScriptObjectGroup();
        }

        /// <summary>
        /// 对象树的节点(模组及其对象、命令);树尚未建立时先建立
        /// </summary>
        public Dictionary<string, ScriptObjectGroup> GetScriptTreeNodes()
        {
            if (TreeNodes == null)
                GetScriptTree();
            return TreeNodes;
        }

        /// <summary>
        /// 类型带有脚本成员时为脚本类型
        /// </summary>
        public bool IsScriptType(Type type, out ClassInfo info)
        {
            info = new ClassInfo(type);
            return info.MemberInfoAndAttrs != null && info.MemberInfoAndAttrs.Count > 0;
        }

        private void LoadObjects()
        {
            RefObjects = new Dictionary<string, object>();
            ScriptObjects = new Dictionary<string, ScriptObject>();
            var project = ServerHostManager.GetServerHost().Project;
            if (project == null)
                return;
            foreach (var item in project.Objects)
            {
                RefObjects[item.Key] = item.Value;
                ClassInfo info;
                if (item.Value is IRefObject refObject && IsScriptType(item.Value.GetType(), out info))
                    ScriptObjects[item.Key] = new ScriptObject(refObject, info);
            }
        }

        public void Dispose()
        {
            TreeNodes?.Clear();
            TreeNodes = null;
            TreeViewModel = null;
            RefObjects.Clear();
            ScriptObjects.Clear();
        }
    }
}
