/*
 * Loads one gateway's configuration into a tabbed editor, and also provides a dialog that
 * subscribes gateways to a log server. The constructor binds the view model, starts TransferFile
 * and builds the tabs through Init. TransferFile asks the gateway to zip its project modules and
 * downloads the archive. TransferCompleteEventHandler then unzips it and deserializes the IO and
 * tag files into the matching tab views in parallel. RefreshView rebuilds the tabs, and Close logs
 * out and disposes the download engine and the tab contents. LogSourceConfigView marks rows by
 * subscription status and sends the checked hosts to the log server on background threads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ZALVIRIO.SCADA.UICommon.Controls;
using ZALVIRIO.SCADA.GatewayConfig.ViewModel;
using ZALVIRIO.SCADA.Alarm;
using ZALVIRIO.SCADA.Common.Helper;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.Gateway;
using ZALVIRIO.SCADA.GatewayConfig.Helper;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ZipHelper;
using ScadaEnvironment = ZALVIRIO.SCADA.Helper.ScadaEnvironment;
using ZALVIRIO.SCADA.IOCore;
using ZALVIRIO.SCADA.SuperSocket.Client.DownLoad;
using ZALVIRIO.SCADA.Tag;
using ZALVIRIO.SCADA.UICommon.Controls.Buttons;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using ZALVIRIO.SCADA.UICommon.WindowManage.Interface;
using ZALVIRIO.SCADA.UICore;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.GatewayConfig.View
{
	/// <summary>
	///     GatewayView.xaml 的交互逻辑
	/// </summary>
	public partial class GatewayView : IView, IUIModule
	{
		internal const string DefaultId = "ZALVIRIO.SCADA.GatewayConfig.GatewayInfoView,ZALVIRIO.SCADA.GatewayConfig.dll";

		public static string ImagePath => Path.Combine("Images", "Intelligent.svg");

		private readonly GatewayViewModel _viewModel;

		private GatewayIOView _deviceIOTagView;
		private GatewayTagView _tagGroupView;
		private DownLoadEngine _downLoadEngine;

		public event EventHandler NotifySave;

		public string Id { get; set; }

		public string DisplayName { get; set; } = "GateWay";

		#region 构造方法

		public GatewayView(GatewayViewModel viewModel)
		{
			InitializeComponent();
			_viewModel = viewModel;

			// Appending the gateway IP to DefaultId gives each gateway's view its own Id.
			Id = DefaultId + _viewModel.IP;
			// The alternation pattern removes hyphens, straight and curly quotes, angle brackets
			// and spaces from the gateway name.
			var sb = "-|\"|'|‘|’|“|”|<|>| ";
			var name = Regex.Replace(_viewModel.Name, sb, string.Empty) + "信息";
			Name = _viewModel.Name.ToLower().StartsWith("ebox") ? Name = name : Name = "EBox" + name;

			//绑定当前基础配置
			GatewayMainInfoGrid.DataContext = _viewModel;
			// TransferFile only queues background work. Init then creates _deviceIOTagView and
			// _tagGroupView, whose Init methods the download completion handler calls.
			TransferFile();
			Init();

			// These delegates let the view model drive this view's loading overlay and marshal
			// work onto the UI thread.
			_viewModel.SetDispatcher(Dispatcher);
			_viewModel.ShowAnimation = () => AnimationConfig.Show();
			_viewModel.StopAnimation = () => AnimationConfig.Hide();
			_viewModel.SetAnimationMsg = s => AnimationConfig.MsgContent = s;
		}

		#endregion 构造方法

		#region 订阅视图变化事件

		/// <summary>
		/// Tabs are added in a fixed order: IO, Tag, Alarm, then user management only when the
		/// channel's session has a token. The RefreshView subscription at the end is balanced by
		/// the unsubscribe in RefreshView before it calls Init again, so the handler stays attached
		/// once.
		/// </summary>
		public void Init()
		{
			//IO通道信息配置页
			_deviceIOTagView = new GatewayIOView(_viewModel.Channel, _viewModel.TokenId,
				_viewModel.ProjectFullPath);
			var deviceIOConfigView = new TabItem
			{
				Content = _deviceIOTagView,
				Header = "IOTag信息"
			};
			// The tab takes its DataContext from the child view, so the IsSelected binding on the
			// next line resolves against the child's view model.
			deviceIOConfigView.SetBinding(FrameworkElement.DataContextProperty,
				new Binding("DataContext") {Source = _deviceIOTagView});
			deviceIOConfigView.SetBinding(TabItem.IsSelectedProperty, "IsSelected");
			GatewayTabControl.Items.Add(deviceIOConfigView);

			//变量组信息配置页
			_tagGroupView = new GatewayTagView(_viewModel.Channel, _viewModel.TokenId, _viewModel.ProjectFullPath);
			var tagGroupView = new TabItem
			{
				Content = _tagGroupView,
				Header = "Tag信息"
			};
			tagGroupView.SetBinding(FrameworkElement.DataContextProperty,
				new Binding("DataContext") {Source = _tagGroupView});
			tagGroupView.SetBinding(TabItem.IsSelectedProperty, "IsSelected");
			GatewayTabControl.Items.Add(tagGroupView);

			//报警配置页
			var alarmViewmodel = new GatewayAlarmViewModel(_viewModel);
			var alarmView = new GatewayAlarmView(alarmViewmodel) { Name = this.Name };

			var alarmItem = new TabItem
			{
				Content = alarmView,
				Header = "报警信息"
			};
			alarmItem.SetBinding(FrameworkElement.DataContextProperty,
				new Binding("DataContext") { Source = alarmView });
			alarmItem.SetBinding(TabItem.IsSelectedProperty, "IsSelected");
			GatewayTabControl.Items.Add(alarmItem);

			//用户管理配置页
			if (!string.IsNullOrEmpty(TokenHelper.GetToken(_viewModel.Channel.SessionId)))
			{
				var gatewayUserManageViewModel = new GatewayUserManageViewModel(_viewModel.Channel);
				var gatewayUserManageView = new GatewayUserManageView(gatewayUserManageViewModel);
				var userManageView = new TabItem
				{
					Content = gatewayUserManageView,
					Header = "用户管理",
					DataContext = gatewayUserManageViewModel
				};
				userManageView.SetBinding(TabItem.IsSelectedProperty, "IsSelected");
				GatewayTabControl.Items.Add(userManageView);
			}
			else
			{
				// Without a session token no user-management tab is added, the user name shows
				// "NULL" and the password-change button is hidden.
				_viewModel.UserName = "NULL";
				Btn_PasswordRevise.Visibility = Visibility.Collapsed;
			}
			_viewModel.RefreshView += RefreshView;
		}

		#endregion 订阅视图变化事件

		#region 配置加载及按不同图层筛选

		/// <summary>
		///     传输压缩包
		/// </summary>
		private void TransferFile()
		{
			// The overlay is shown synchronously on the UI thread before the remote call starts on
			// a background task.
			Dispatcher.Invoke(() =>
			{
				AnimationConfig.Show();
				AnimationConfig.MsgContent = "正在加载......";
			});
			// The gateway is asked to zip the modules of the project at ProjectFullPath, and it
			// returns the archive's remote path in ReturnBody.
			Task.Factory.StartNew(() =>
			{
				var result = _viewModel.Channel.ExecRemoteMethod<InvokeMessage>("ZipProjectModulesFile",
					new object[]
					{
						_viewModel.ProjectFullPath
					});
				// A result counts as failed when it is null, when IsSuccess is false, or when it
				// succeeds with an empty path. A null result adds a timeout hint and an empty path
				// adds its own hint. A plain failure contributes only its ErrorMsg, which is
				// appended in every case when present.
				if (result == null || !result.IsSuccess || (result.IsSuccess &&
				                                                string.IsNullOrEmpty(result.ReturnBody)))
				{
					var errMsg = string.Empty;
					if (result == null)
						errMsg = "可能为网络超时，请检查网络是否连通或者网络是否稳定\r\n";
					else if (result.IsSuccess && string.IsNullOrEmpty(result.ReturnBody))
						errMsg = "远程调用成功返回，但返回的路径为空\r\n";

					var resultErrorMsg = result?.ErrorMsg;
					if (!string.IsNullOrEmpty(resultErrorMsg))
						errMsg += resultErrorMsg;

					errMsg = @"无法获取远程压缩文件的路径，请关闭界面重试，详情：" + errMsg;
					Logger.Warn(errMsg);

					Dispatcher.Invoke(() =>
					{
						ScadaWorkbenchManager.ShowMessage(errMsg);
						AnimationConfig.Hide();
					});
					return;
				}

				// Backslashes become forward slashes, so "a\b\p.zip" becomes "a/b/p.zip" before
				// the download request.
				var zipFilePath = result.ReturnBody.Replace("\\", "/");
				//新建文件路径
				var newZipFilePath = Path.Combine(ScadaEnvironment.OSCommand.GetSystemTmpDir(),
					$"MELLARIA_{GenerateUid.GenerateGuid()}.zip");
				// The local target is a GUID-named zip in the system temp directory.
				// _downLoadEngine is passed by ref so the helper can store the engine that Close
				// later disposes.
				DownloadProFileTransferHelper.GetProjectFile(this, _viewModel.Channel, ref _downLoadEngine,
					_viewModel.Channel.IP,
					newZipFilePath, zipFilePath, TransferCompleteEventHandler);
			});
		}

		/// <summary>
		/// The handler ignores arguments that are not TransferCompleteEventArgs and returns when
		/// the zip is missing. The finally block still hides the overlay in both cases.
		/// </summary>
		private void TransferCompleteEventHandler<TEventArgs>(object sender, TEventArgs e)
		{
			try
			{
				if (!(e is TransferCompleteEventArgs args)) return;

				if (!File.Exists(args.ZipFilePath)) return;

				// The extraction folder is the zip path without its extension, so
				// ".../MELLARIA_x.zip" unpacks into ".../MELLARIA_x".
				var tmpDir = Path.Combine(Path.GetDirectoryName(args.ZipFilePath),
					Path.GetFileNameWithoutExtension(args.ZipFilePath));

				ZipHelper.UnZip(args.ZipFilePath, tmpDir, false);
				File.Delete(args.ZipFilePath);

				// Both files are read in parallel, and GetObject deletes each file after reading
				// it. An exception inside either task surfaces from Task.WaitAll as an
				// AggregateException and reaches the outer catch.
				var deviceIOtask = Task.Factory.StartNew(() =>
				{
					var daqManager = GetObject<DAQManager>(Path.Combine(tmpDir, "IOLink.scfg"));
					_deviceIOTagView.Init(_viewModel.Channel, daqManager);
				});

				var tagGrouptask = Task.Factory.StartNew(() =>
				{
					var tagGroup = GetObject<TagGroup>(Path.Combine(tmpDir, "TagInfo.scfg"));
					_tagGroupView.Init(_viewModel.Channel, tagGroup);
				});

				Task.WaitAll(deviceIOtask, tagGrouptask);

				try
				{
					// Subfolders and files in the temp directory are purged when their age in
					// whole days is two or more. An item 47 hours old has Days = 1 and is kept, so
					// this run's extraction folder survives. Purge errors are only logged.
					var dir = ScadaEnvironment.OSCommand.GetSystemTmpDir();
					if (Directory.Exists(dir))
					{
						var di = new DirectoryInfo(dir);
						var directoryInfos = di?.GetDirectories();
						if (directoryInfos != null && directoryInfos.Length > 0)
						foreach (var item in directoryInfos)
							if ((DateTime.Now - item.CreationTime).Days >= 2)
								item.Delete(true);

						var fileInfos = di.GetFiles();
						if (fileInfos != null && fileInfos.Length > 0)
						foreach (var item in fileInfos)
							if ((DateTime.Now - item.CreationTime).Days >= 2)
								item.Delete();
					}
				}
				catch (Exception exception)
				{
					Logger.Exception(exception);
				}
			}
			catch (Exception ex)
			{
				Logger.Exception(ex);
				ScadaWorkbenchManager.ShowException(ex);
			}
			finally
			{
				Dispatcher.Invoke(() =>
				{
					AnimationConfig.Hide();
				});
			}
		}

		/// <summary>
		/// Returns default(T) when the file is absent, otherwise the JSON-deserialized object. The
		/// calling thread is registered with ThreadRegisterManager around the read, and the file is
		/// deleted afterwards.
		/// </summary>
		private T GetObject<T>(string filePath)
		{
			T configClass;
			configClass = default(T);
			ThreadRegisterManager.Register();
			if (File.Exists(filePath))
				configClass =
					(T) JsonHelper.JsonDeserializeFromFile(filePath, typeof(T));
			ThreadRegisterManager.UnRegister();
			if (File.Exists(filePath))
				File.Delete(filePath);
			return configClass;
		}

		/// <summary>
		/// Runs on the UI thread. It disposes the current tab contents, clears the tabs and
		/// rebuilds them through Init, logging any exception as a warning while the overlay is
		/// always hidden.
		/// </summary>
		private void RefreshView(object sender, EventArgs e)
		{
			Dispatcher.Invoke(() =>
			{
				try
				{
					AnimationConfig.Show();
					AnimationConfig.MsgContent = "正在重新加载...";
					CloseTabItems();
					GatewayTabControl.Items.Clear();
					_viewModel.RefreshView -= RefreshView;
					Init();
				}
				catch (Exception ex)
				{
					Logger.WarnException(ex);
				}
				finally
				{
					AnimationConfig.Hide();
				}
			});
		}

		/// <summary>
		/// Logs out, releases the download engine, detaches from refresh requests and disposes
		/// every tab content that implements IDisposable.
		/// </summary>
		public void Close()
		{
			_viewModel.Logout();
			_downLoadEngine?.Dispose();
			_downLoadEngine = null;
			if (GatewayTabControl.Items == null) return;
			_viewModel.RefreshView -= RefreshView;
			CloseTabItems();
		}

		internal void CloseTabItems()
		{
			// Every tab comes from Init as a TabItem, so the cast holds. The tabs themselves stay
			// in the control.
			foreach (TabItem item in GatewayTabControl.Items)
			{
				if (item.Content is IDisposable disposable)
					disposable.Dispose();
			}
		}

		#endregion 配置加载及按不同图层筛选

		/// <summary>
		///     更改参数时触发
		/// </summary>
		/// <param name="paramers"></param>
		public void Init(params object[] paramers)
		{
		}
	}

	/// <summary>
	///     LogSourceConfigView.xaml 的交互逻辑
	/// </summary>
	public partial class LogSourceConfigView
	{
		public List<GatewayViewModel> Source;

		#region 构造函数

		public LogSourceConfigView(List<GatewayViewModel> source)
		{
			InitializeComponent();
			Source = source;

			//初始化dataGridViewModel
			LogItemsViewModel = new LogItemsViewModel(source);
			// The grid's columns are generated from LogItemViewModel, and its rows come from
			// LogItemsViewModel built over the same source list.
			DataGridView = new CustomDataGridView(LogItemsViewModel);
			DataGridView.CreateCol<LogItemViewModel>();
			MainGird.Children.Add(DataGridView);

			SelectAllCommand = new UICommand(SelectAll, CanSelectAll, header: "全选");
			InvertSelectCommand = new UICommand(InvertSelect, CanInvertSelect, header: "反选");
			SelectedAllBtn.Command = SelectAllCommand;
			InvertSelectBtn.Command = InvertSelectCommand;
		}

		#endregion 构造函数

		#region 绑定字段

		public LogItemsViewModel LogItemsViewModel { get; set; }
		public CustomDataGridView DataGridView { get; set; }
		public UICommand SelectAllCommand { get; set; }
		public UICommand InvertSelectCommand { get; set; }

		#endregion 绑定字段

		/// <summary>
		/// Enabled when at least one unchecked row is unsubscribed.
		/// </summary>
		private bool CanInvertSelect()
		{
			if (LogItemsViewModel.ChildViewModels.Count == 0) return false;
			foreach (var item in LogItemsViewModel.ChildViewModels)
			{
				var viewModel = item as LogItemViewModel;
				if (viewModel.Status == StatusString.未订阅.ToString() && !viewModel.Check)
					return true;
			}

			return false;
		}


		/// <summary>
		/// Enabled when at least one unchecked row is subscribed.
		/// </summary>
		private bool CanSelectAll()
		{
			if (LogItemsViewModel.ChildViewModels.Count == 0) return false;
			foreach (var item in LogItemsViewModel.ChildViewModels)
			{
				var viewModel = item as LogItemViewModel;
				if (viewModel.Status == StatusString.已订阅.ToString() && !viewModel.Check)
					return true;
			}

			return false;
		}

		private bool CanReflesh()
		{
			return true;
		}

		private object InvertSelect(object[] paremeters)
		{
			foreach (var item in LogItemsViewModel.ChildViewModels)
			{
				var viewModel = item as LogItemViewModel;
				// Every row's Check is overwritten: unsubscribed rows become checked and all
				// others unchecked. Subscribed A (checked) and unsubscribed B (unchecked) end as A
				// unchecked and B checked.
				viewModel.Check = viewModel.Status == StatusString.未订阅.ToString();
			}

			return null;
		}

		private object SelectAll(object[] paremeters)
		{
			foreach (var item in LogItemsViewModel.ChildViewModels)
			{
				var viewModel = item as LogItemViewModel;
				// Only subscribed rows end up checked, and all others are cleared.
				viewModel.Check = viewModel.Status == StatusString.已订阅.ToString();
			}

			return null;
		}

		private object Reflesh(object[] paremeters)
		{
			return null;
		}

		/// <summary>
		/// Returns a fixed 600×400, non-resizable, centred window hosting this view, and starts a
		/// status refresh before the window is shown.
		/// </summary>
		public MellariaWindowSetting CreatSetting()
		{
			var setting = new MellariaWindowSetting();
			setting.Width = 600;
			setting.Height = 400;
			setting.ResizeMode = ResizeMode.NoResize;
			setting.Title = "日志数据源";
			setting.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			setting.Content = this;
			InitItemStatus();
			return setting;
		}

		private void Subcript_Click(object sender, RoutedEventArgs e)
		{
			// The subscribe and cancel buttons differ only in the action key sent to the log
			// server and in the busy text.
			Action("AddSource", "订阅中......");
		}

		private void Cancle_Subcript(object sender, RoutedEventArgs e)
		{
			Action("RemoveSource", "取消订阅中......");
		}

		/// <summary>
		///     订阅或取消订阅的操作
		/// </summary>
		/// <param name="actionName">操作名 取消订阅："RemoveSource"  添加订阅：“AddSource”</param>
		/// <param name="message">忙碌时显示的信息</param>
		private void Action(string actionName, string message)
		{
			// The method needs at least one row and at least one checked row. Each checked IP is
			// cut at the first colon, so "host:port" sends "host".
			if (LogItemsViewModel.ChildViewModels.Count == 0)
			{
				ScadaWindowManager.ShowMessage("无选择项!");
				return;
			}

			var dic = new List<string>();
			foreach (var item in LogItemsViewModel.ChildViewModels)
			{
				var viewModel = item as LogItemViewModel;
				if (viewModel.Check) dic.Add(viewModel.IP.Split(':')[0]);
			}

			if (dic.Count == 0)
			{
				ScadaWindowManager.ShowMessage("请选择项!");
				return;
			}

			AnimationConfig.Show();
			AnimationConfig.MsgContent = message;
			// On a background thread, the client waits one second after connecting and after
			// sending. If it fails to connect, it reports the error and returns without refreshing
			// statuses. Otherwise it disconnects, hides the overlay and reloads statuses through
			// InitItemStatus.
			new Thread(() =>
			{
				try
				{
					var client = LogSocketClient.GetInstance();
					client.Connect();
					Thread.Sleep(1000);
					if (client.Connected)
					{
						client.Send(new Dictionary<string, List<string>> {[actionName] = dic});
						Thread.Sleep(1000);
					}
					else
					{
						ScadaWindowManager.ShowMessage("与日志服务器连接失败!");
						AnimationConfig.Hide();
						return;
					}

					client.DisConnect();
				}
				catch (Exception ex)
				{
					Logger.Warn(ex.Message);
					ScadaWindowManager.ShowMessage("与日志服务器连接出错!");
				}

				AnimationConfig.Hide();
				InitItemStatus();
			}).Start();
		}

		/// <summary>
		/// After connecting and waiting one second, it reads the server's IpList. On the UI thread,
		/// each row whose host part is a key in that list is marked subscribed and the rest
		/// unsubscribed. Any exception is logged and reported as a connection error.
		/// </summary>
		private void InitItemStatus()
		{
			AnimationConfig.Show();
			AnimationConfig.MsgContent = "更新数据源信息中......";
			new Thread(() =>
			{
				try
				{
					var client = LogSocketClient.GetInstance();
					client.Connect();
					Thread.Sleep(1000);
					var dic = client.IpList;
					Dispatcher.Invoke(() =>
					{
						foreach (var item in LogItemsViewModel.ChildViewModels)
						{
							var viewModel = item as LogItemViewModel;
							viewModel.Status = dic.ContainsKey(viewModel.IP.Split(':')[0])
								? StatusString.已订阅.ToString()
								: StatusString.未订阅.ToString();
						}
					});
					client.DisConnect();
				}
				catch (Exception ex)
				{
					Logger.Warn(ex.Message);
					ScadaWindowManager.ShowMessage("与日志服务器连接出错!");
				}

				AnimationConfig.Hide();
			}).Start();
		}
	}
}
