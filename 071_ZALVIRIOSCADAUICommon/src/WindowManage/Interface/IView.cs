using System;

namespace ZALVIRIO.SCADA.UICommon.WindowManage.Interface
{
    /// <summary>
    /// 界面接口
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// 窗体 Id
        ///
        /// (Id 是在创建 ViewModel 成功后， 放在 ViewModelManager 中，
        /// ViewModelManager 又跟 ViewModel 绑定上。)
        /// </summary>
        string Id { get; set; }
        /// <summary>
        /// 通知保存
        /// </summary>
        event EventHandler NotifySave;
    }
}
