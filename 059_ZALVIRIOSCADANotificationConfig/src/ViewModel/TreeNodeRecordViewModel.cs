/*
 * Tree node for a record notification item, holding its rule grid and the database settings used
 * for recording. The constructor stores the item and server view model, then LoadModel substitutes
 * a new item named "Record" when none was given. It wraps a RecordNotificationItem's Rules in a
 * NotificationRulesViewModel and looks up the database config for the notification server from the
 * HDA plug-in. The modified flag lives on the server view model, not on this node.
 */
using System;
using ZALVIRIO.SCADA.Common;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Database;
using ZALVIRIO.SCADA.HDA;
using ZALVIRIO.SCADA.HDA.Common;
using ZALVIRIO.SCADA.Notification;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.View.ViewModel;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel{

	/// <summary>
	/// 类型列表节点的ViewModel
	/// </summary>
	public class TreeNodeRecordViewModel : TreeNodeBaseViewModel
	{
		public DatabaseConfig DatabaseConfig { get; set; }

		public override bool IsModify
		{
			// Reads and writes go to NotificationServerViewModel, so it must be set before
			// IsModify is used; writing the current value again is skipped.
			get => NotificationServerViewModel.IsModify;
			set
			{
				if (NotificationServerViewModel.IsModify != value)
				{
					NotificationServerViewModel.IsModify = value;
				}
			}
		}
		public EventServerViewModel NotificationServerViewModel { get; set; }
		public NotificationRulesViewModel NotificationRulesViewModel { get; set; }
		/// <summary>
		/// 是否是同步模式
		/// </summary>
		protected override bool IsModelMap { get; set; } = true;

		public TreeNodeRecordViewModel(EventServerViewModel notificationServerViewModel, BaseNotificationItem item)
		{
			TreeItemIcon = (@"pack://application:,,,/ZALVIRIO.SCADA.UICommon;component/Resources/Images/ResDatabase.svg");
			Model = item;
			NotificationServerViewModel = notificationServerViewModel;
			LoadModel();
		}

		/// <summary>
		/// 初始化数据
		/// </summary>
		public override void LoadModel()
		{
			// A null item is replaced by a new RecordNotificationItem named "Record", so the
			// switch below then takes the record case.
			if (Model == null)
			{
				var recordNotificationItem = new RecordNotificationItem();
				recordNotificationItem.Name = "Record";
				Model = recordNotificationItem;
			}

			
			switch (Model)
			{
				case RecordNotificationItem recordNotificationItem:
					{
						Name = recordNotificationItem.Name;
						NotificationRulesViewModel = new NotificationRulesViewModel(recordNotificationItem.Rules, this);
						DataCollection = NotificationRulesViewModel;
						break;
					}
				default:
					break;
			}

			// Runs for any model; it reads NotificationServerViewModel, which the constructor sets
			// before calling LoadModel.
			LoadDatabaseConfig();
		}

		private void LoadDatabaseConfig()
		{
			try
			{
				// The lookup's boolean result is ignored; a null config falls back to the one from
				// CreateNewDatabaseConfigWithInfluxDb. Any exception is logged at info level and
				// leaves DatabaseConfig as it was.
				var hdaServer = ServerHostManager.GetServerHost().Project.PlugIns["HDA"] as HDAServer;
				HDAConfigHelper.TryGetDatabaseConfig(hdaServer, NotificationServerViewModel.NotificationServer.Name, out var databaseConfig);
				DatabaseConfig = databaseConfig ?? DatabaseConfigViewModel.CreateNewDatabaseConfigWithInfluxDb();
			}
			catch (Exception exception)
			{
				Logger.Info(exception.Message);
			}
		}
		/// <summary>
		/// 保存数据
		/// </summary>
		public override void SaveModel()
		{
			DataCollection.SaveModel();
		}

		/// <summary>
		/// 复制控件
		/// </summary>
		/// <returns></returns>
		public override TreeNodeBaseViewModel CreateTreeNodeViewModel()
		{
			TreeNodeNotificationViewModel treeNodeViewModel = null;
			try
			{
				// Produces a notification group node with an empty NotificationGroup, sharing this
				// node's NotificationServerViewModel.
				treeNodeViewModel = new TreeNodeNotificationViewModel(this.NotificationServerViewModel, new NotificationGroup());
			}
			catch (System.Exception)
			{
				throw;
			}
			return treeNodeViewModel;
		}

		public void SelectRowChanged(BaseViewModel baseViewModel)
		{
			NotificationServerViewModel?.SelectRowChanged(baseViewModel);
		}
	}
}
