/*
 * Declares the reference engine contract that ReferenceAccess forwards to. It covers setting up
 * and tearing down the managers, finding which properties an object uses and which references
 * point at given paths, counting error references and instances of a type, and replacing renamed
 * paths. The replacement calls return the names of the modules that need saving.
 */
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Common.Reference;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.Reference.Interfaces
{
	interface IReferenceEngine
	{
        #region 入口
        void ResetManagerInstance();
		void ClearManagerInstance();
		#endregion
		Dictionary<RefProperty, List<RefValue>> GetObjectUse(string path);

		Dictionary<string, List<RefValue>> GetRefObjects(IEnumerable<string> refPaths);
        /// <summary>
        /// 统计出现引用情况
        /// </summary>
        /// <returns></returns>
        List<RefValue> SearchError();
        int SearchTypeCount(Type targetType);
		Dictionary<string, IRefObject> GetAllRefObjects();
		#region 引用替换
        List<string> Replace(IEnumerable<Tuple<string, string>> replacePaths);
		List<string> ReplaceRefObjects(params Tuple<string, List<RefValue>>[] newNameRefValues);
		List<Tuple<string, string>> GetGroupNameChanges(string oldName, string newName, string parentPath);
		#endregion
        object GetTestObject(string command);
    }
}
