using System.Windows.Controls;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.UICommon.View
{
    /// <summary>
    /// 配置界面基类
    /// </summary>
    public class BaseView : UserControl
    {
        /// <summary>
        /// 界面的视图模型
        /// </summary>
        public BaseViewModel ViewModel { get; set; }

        /// <summary>
        /// 界面标题，弹窗显示时用作窗口标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 保存界面的修改，返回false表示保存未完成
        /// </summary>
        public virtual bool SaveModel()
        {
            ViewModel?.SaveModel();
            return true;
        }
    }
}
