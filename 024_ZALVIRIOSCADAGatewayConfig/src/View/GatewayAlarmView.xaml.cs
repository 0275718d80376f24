/*
 * Shows the gateway's alarm list from GatewayAlarmViewModel and lets the user acknowledge selected
 * alarms. The view hands its Dispatcher to the view model, and disposing the view disposes the
 * view model.
 */
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.UICore.Workbench;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
    /// <summary>
    /// GatewayAlarmView.xaml 的交互逻辑
    /// </summary>
    public partial class GatewayAlarmView : BaseMELLARIAUserControl, IDisposable
    {
        private readonly GatewayAlarmViewModel _viewModel;

        public GatewayAlarmView(GatewayAlarmViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = _viewModel;
            _viewModel.SetDispatcher(Dispatcher);
        }

        private void grid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row headers show one-based numbers, so the row at index 0 is labelled 1.
            e.Row.Header = e.Row.GetIndex() + 1;
        }

        /// <summary>
        /// 释放实例持有的资源
        /// </summary>
        public void Dispose()
        {
            _viewModel.Dispose();
        }

        /// <summary>
        /// 处理报警确认按钮的单机事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Bt_Ack_Click(object sender, RoutedEventArgs e)
        {
            //// 备用状态下禁止应答报警
            if (_viewModel.IsStandbyState())
            {
                ScadaWorkbenchManager.ShowMessage("备用状态下无法应答报警");
                return;
            }

            // Nothing is acknowledged when no row is selected.
            var selectedRows = AlarmGrid.SelectedItems;
            if (selectedRows.Count == 0)
            {
                return;
            }

            foreach (AlarmRecord alarmRecord in selectedRows)
            {
                // Each selected record is converted with ToStringList and acknowledged separately,
                // with the lock on Children held for each call.
                lock (_viewModel.Children)
                {
                    _viewModel.AckAlarm(_viewModel.ToStringList(alarmRecord));
                }
            }
        }
    }
}
