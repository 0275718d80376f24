using ZALVIRIO.SCADA.UICommon.ViewModel;
using System.Collections.Generic;

namespace ZALVIRIO.SCADA.UICommon.WindowManage.Interface
{
    /// <summary>
    /// ViewModels are keyed by string, presumably their full path.
    /// </summary>
    public interface IViewModelMap
    {
        /// <summary>
        /// 添加 ViewModel
        /// </summary>
        /// <param name="baseViewModel"></param>
        void Add(BaseViewModel baseViewModel);
        /// <summary>
        /// 移除 ViewModel
        /// </summary>
        /// <param name="baseViewModel"></param>
        /// <returns></returns>
        bool Remove(BaseViewModel baseViewModel);
        /// <summary>
        /// 获取所有的 ViewModel
        /// </summary>
        /// <returns></returns>
        Dictionary<string, BaseViewModel> GetViewModels();
        /// <summary>
        /// 清除已经删除的 ViewModel
        /// </summary>
        /// <param name="moduleRoot"></param>
        void ClearDeletedViewModels(BaseViewModel moduleRoot);
        /// <summary>
        /// 根据完整路径查询模型事例
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        BaseViewModel SearchViewModel(string fullName);       
    }
}
