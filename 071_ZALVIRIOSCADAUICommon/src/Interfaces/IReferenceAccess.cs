using System;
using System.Collections.Generic;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.UICommon.Interfaces
{
    /// <summary>
    /// Reference bookkeeping between configuration objects by full path. Rename and delete flows
    /// use it to find and rewrite every reference. NeedSave tells the host that references changed.
    /// </summary>
    public interface IReferenceAccess
    {
        /// <summary>
        /// 需要保存事件
        /// </summary>
        event EventHandler<NotifySaveEventArgs> NeedSave;
        /// <summary>
        /// 重置管理实例（获取最新的管理实例，用于更新引用对象）
        /// </summary>
        void ResetManagerInstance();

        /// <summary>
        /// 清除管理实例（用于项目重新加载数据）
        /// </summary>
        void ClearManagerInstance();
            /// <summary>
        /// 搜索错误
        /// </summary>
        /// <returns></returns>
        List<RefValue> SearchError();
        /// <summary>
        /// 搜索类型
        /// </summary>
        /// <param name="type">类型</param>
        /// <returns></returns>
        int SearchType(Type type);
        /// <summary>
        /// 搜索数据对象中需要更改的引用属性 RT
        /// </summary>
        /// <param name="path">完整路径</param>
        /// <returns></returns>
        List<RefValue> GetRefObjects(string path);

      
        /// <summary>
        /// 搜索数据对象中需要更改的引用属性 RT多个
        /// </summary>
        /// <param name="refPaths">完整路径</param>
        /// <returns></returns>
        Dictionary<string, List<RefValue>> GetRefObjects(List<string> refPaths);
        /// <summary>
        /// GetObjectUse
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        Dictionary<RefProperty,List<RefValue>> GetObjectUse(string path);
        /// <summary>
        /// 获取所有的引用对象
        /// </summary>
        /// <returns></returns>
        Dictionary<string, IRefObject> GetAllRefObjects();
        /// <summary>
        /// 替换
        /// </summary>
        /// <param name="oldPath"></param>
        /// <param name="newPath"></param>
        void Replace(string oldPath, string newPath);
        /// <summary>
        /// 替换
        /// </summary>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        /// <param name="parentPath"></param>
        void Replace(string oldName,string newName,string parentPath);
        /// <summary>
        /// 单个对象多个路径的替换
        /// </summary>
        /// <param name="replacePaths">Item1原来路径 Item2替换路径</param>
        void Replace(List<Tuple<string,string>> replacePaths);

        /// <summary>
        /// 替换引用引用对象
        /// </summary>
        /// <param name="newPath">新的引用路径</param>
        /// <param name="refValues"></param>
        void ReplaceRefObjects(string newPath,List<RefValue> refValues);
        /// <summary>
        /// 单元测试使用
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        object GetTestObject(string command);
    }
}
