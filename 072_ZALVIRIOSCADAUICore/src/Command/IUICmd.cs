namespace ZALVIRIO.SCADA.UICore.Command
{
    using System.Collections.Generic;
    using ZALVIRIO.SCADA.UICommon.ViewModel;
    using ZALVIRIO.SCADA.VariableBrowser;

    /// <summary>
    /// A module command that also feeds the variable browser: trees, objects, tag checks and
    /// service groups.
    /// </summary>
    public interface IUICmd : IDevCmd
    {
        /// <summary>
        /// 获取该模块的树结构
        /// </summary>
        /// <returns></returns>
        TreeNodeBaseViewModel GetTreeView();

        /// <summary>
        /// 获取模块对象
        /// </summary>
        /// <returns></returns>
        ObjSource GetModuleObj(string projectPath, bool isGetServiceObj=false);

        /// <summary>
        /// 判断是否为真实变量
        /// </summary>
        /// <param name="tagPath"></param>
        /// <returns></returns>
        bool IsRealTag(string tagPath);

        /// <summary>
        /// 获取变量数据类型
        /// </summary>
        /// <param name="tagPath"></param>
        /// <param name="tagType"></param>
        /// <returns></returns>
        bool GetTagType(string tagPath, out int tagType);

        /// <summary>
        /// 获取变量编辑控制器，用于自定义增
        /// </summary>
        /// <returns></returns>
        IVariableEditController GetVariableEditController();

        /// <summary>
        /// Builds a module string for the given service and groups.
        /// </summary>
        string GetNetServiceModuleStr(string serviceName,List<string> groups);

        /// <summary>
        /// 新增组给变量浏览器
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="serGroup"></param>
        /// <returns></returns>
        bool AddServiceModuleGroup(string serviceName, string serGroup);

        /// <summary>
        /// 删除组
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="groups"></param>
        /// <returns></returns>
        bool DeleteServiceModuleGroup(string serviceName, List<string> groups);

        /// <summary>
        /// 获取变量组
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="addServiceName"></param>
        /// <returns></returns>
        List<string> GetNetServiceGroups(string serviceName, bool addServiceName=false);

        /// <summary>
        /// 获取指定变量服务的变量树模型
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        TreeNodeBaseViewModel GetNetServiceTree(string serviceName);
    }
}
