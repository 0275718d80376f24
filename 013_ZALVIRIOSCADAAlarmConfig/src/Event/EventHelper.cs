/*
 * Shows the alarm event filter dialog for the event view. A filter view model is built from the
 * incoming filter and wrapped in a view inside a pop-up form. The window manager then shows that
 * form as a window titled with the alarm-parameter caption.
 */
using ZALVIRIO.SCADA.Common.Event;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.Alarm.Rules;
using ZALVIRIO.SCADA.Alarm.Helper;
using ZALVIRIO.SCADA.UICommon.View;
using WindowManage = ZALVIRIO.SCADA.UICommon.WindowManage;

namespace ZALVIRIO.SCADA.AlarmConfig.Event
{
    public class EventHelper : IEventViewHelper
    {
        /// <summary>
        /// 打开事件搜索窗体
        /// </summary>
        /// <param name="baseEventArgsFilter"></param>
        /// <returns></returns>
        public BaseEventArgsFilter OpenEventArgsView(BaseEventArgsFilter baseEventArgsFilter)
        {
            ViewModel.AlarmEventFilterViewModel viewModel = new ViewModel.AlarmEventFilterViewModel(baseEventArgsFilter);
            View.AlarmEventFilterView view = new View.AlarmEventFilterView(viewModel);
            AutoPopFrm frm = new AutoPopFrm()
            {
                ContentSource = view,
            };
            // Only a true result from the window hands back the edited filter; a cancelled or
            // closed dialog yields null, so callers must treat null as "keep the old filter".
            if (WindowManage.ScadaWindowManager.ShowWindow(frm.CreateWindowSetting("报警参数")) == true)
            {
                return viewModel.GetFilter();
            }
            return null;
        }
    }
}
