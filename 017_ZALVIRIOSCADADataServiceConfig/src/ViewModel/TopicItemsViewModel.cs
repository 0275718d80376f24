/*
 * Keeps the topic items of one group in an editable grid and keeps them in step with a template
 * list shared with the tree node. LoadModel builds one TopicItemViewModel per stored item, and
 * SaveModel rebuilds the group's item list from the rows in grid order. When a template is
 * renamed, or the template dialog is confirmed, the cached renames are applied to every grid in
 * the tree, starting from its root. Import and export also handle a companion template file. Its
 * name is made by adding "Temp" before the file's extension, and on a failed or empty import the
 * rows that were there before are put back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataService;
using ZALVIRIO.SCADA.DataServiceConfig.View;
using ZALVIRIO.SCADA.Helper;
using ZALVIRIO.SCADA.Helper.ExcellHelper;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICore.Workbench;

namespace ZALVIRIO.SCADA.DataServiceConfig.ViewModel
{
	/// <summary>
	/// MQTT通信配置组数据列表
	/// </summary>
	public class TopicItemsViewModel : CustomDataGridViewModel
	{
		#region 构造函数
		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="parent">所在的节点</param>
		/// <param name="mqttGroup">通讯配置组</param>
		public TopicItemsViewModel(TopicTreeNodeViewModel parent, BaseDataServiceGroup mqttGroup)
		{
			// The parent must not be null: the shared TemplatesViewModel is read from it at once.
			Parent = parent;
			TemplatesViewModel = parent.TemplatesViewModel;
		
			// A null group is replaced by an empty one, so LoadModel and SaveModel always find a
			// BaseDataServiceGroup.
			if (mqttGroup == null)
			{
				mqttGroup = new BaseDataServiceGroup();
			}

			Model = mqttGroup;
			// Name checks are passed to JudgeExistGroupName, which looks at sibling tree nodes.
			OtherCheckIfExistSameName = JudgeExistGroupName;
			NewTagName = "Item";
			HiddenToolBatchAddButton = true;
			HiddenToolClearButton = true;
			HiddenToolSaveButton = true;
			HiddenToolTemplateButton = false;
			// This must come last, because LoadModel subscribes to TemplatesViewModel and reads
			// Model.
			LoadModel();
		}
		#endregion

		#region 属性相关
		
		private List<ColumnInfo> _columnInfos;
		/// <summary>
		/// Built on first read by GetColumnInfos and then cached; the virtual GetColumnInfos lets
		/// subclasses change the columns.
		/// </summary>
		public List<ColumnInfo> ColumnInfos
		{
			get
			{
				if (_columnInfos != null)
				{
					return _columnInfos;
				}
				
				return _columnInfos = GetColumnInfos();
			}
			set
			{
				if (value != _columnInfos)
				{
					_columnInfos = value;
				}
			}
		}

		private bool _isSort;
		/// <summary>
		/// Only a real change sets IsModify. Loading a group whose IsSort is true therefore also
		/// sets it.
		/// </summary>
		public bool IsSort
		{
			get { return _isSort; }
			set
			{
				if (_isSort != value)
				{
					_isSort = value;
					IsModify = true;
				}
			}
		}

		public TemplatesViewModel TemplatesViewModel { get; set; }

		protected override bool IsModelMap { get; set; } = true;
		#endregion

		public override void LoadModel()
		{
			if (!(Model is BaseDataServiceGroup mqttGroup))
			{
				Logger.Trace("Model is Null");
				return;
			}

			// A stored item that is not a TopicItem casts to null, and GetItemViewModelFromItem
			// then gives it an empty TopicItem.
			foreach (var mqttItem in mqttGroup.Items)
			{
				var item = GetItemViewModelFromItem(mqttItem as TopicItem);
				AddChild(item);
			}

			IsSort = mqttGroup.IsSort;
			
			// Each call to LoadModel adds one more subscription to template renames.
			TemplatesViewModel.ItemNameChange += ChangeTemplateName;
		}

		/// <summary>
		/// Applies the pending template renames across the tree, then empties the cache so the same
		/// renames are not applied again.
		/// </summary>
		void ChangeTemplateName(object sender, EventArgs e)
		{
			UpdateTemplateSource();
			
			NameChangedCache.CacheList.Clear();
		}

		public override void SaveModel()
		{
			if (!(Model is BaseDataServiceGroup topicGroup))
			{
				Logger.Trace("Model is Null");
				return;
			}

			//每次保存前先清空模型的Items
			topicGroup.Items.Clear();

			foreach (var item in ChildViewModels)
			{
				item.SaveModel();
				// A row whose model is not a TopicItem is added as null.
				topicGroup.Items.Add(item.Model as TopicItem);
			}

			topicGroup.IsSort = IsSort;

			TemplatesViewModel?.SaveModel();
		}

		/// <summary>
		/// 根据Item得到对应的视图模型
		/// </summary>
		/// <param name="topicItem"></param>
		/// <returns></returns>
		public virtual TopicItemViewModel GetItemViewModelFromItem(TopicItem topicItem)
		{
			if (topicItem == null)
			{
				topicItem = new TopicItem();
			}

			return new TopicItemViewModel(this, topicItem);
		}

		/// <summary>
		/// 新增模板按钮
		/// </summary>
		public override void TemplateButton()
		{
			// Takes a snapshot of the templates before the dialog, so a cancel can restore them.
			List<BaseViewModel> clone = TemplatesViewModel.ChildViewModels.ToList();
			
			TemplateConfig template = new TemplateConfig(TemplatesViewModel);

			// ShowWindow returns a nullable bool, so only an explicit true counts as confirmed;
			// false or null takes the restore path.
			if (ScadaWorkbenchManager.ShowWindow(template.CreateWindowSetting("模板编辑")) == true)
			{
				UpdateTemplateSource();

				IsModify = true;
			}
			else
			{
				// On cancel the template list goes back to the snapshot, and every row's template
				// dictionary is rebuilt from it.
				TemplatesViewModel.ClearChilds();

				foreach (BaseViewModel baseViewModel in clone)
				{
					TemplatesViewModel.AddChild(baseViewModel);
				}

				foreach (TopicItemViewModel mqttItemViewModels in ChildViewModels)
				{
					mqttItemViewModels.DicTemplateName.Clear();
					mqttItemViewModels.DicTemplateName = GetDicTemplateName();
				}
			}

			// The cache is cleared on both paths, so renames made in a cancelled dialog are
			// dropped.
			NameChangedCache.CacheList.Clear();
		}
		
		/// <summary>
		/// 获得模板数据字典
		/// </summary>
		/// <returns></returns>
		private Dictionary<string, string> GetDicTemplateName()
		{
			// Maps each template name to itself. Two templates with the same name make Add throw.
			Dictionary<string, string> dic = new Dictionary<string, string>();

			if (TemplatesViewModel.ChildViewModels.Count == 0)
			{
				return dic;
			}

			foreach (var item in TemplatesViewModel.ChildViewModels)
			{
				dic.Add(item.Name, item.Name);
			}

			return dic;
		}

		/// <summary>
		/// Walks the tree recursively. For each node whose grid is a TopicItemsViewModel, it groups
		/// rows by TemplateName and then applies the cached renames in order. Because the groups
		/// are re-keyed after each rename, A→B followed by B→C moves rows from A to C. A rename to
		/// an empty name removes the template from those rows.
		/// </summary>
		private void UpdateTemplateSource(TreeNodeBaseViewModel treeNodeBaseViewModel)
		{
			if (treeNodeBaseViewModel.DataCollection is TopicItemsViewModel dataCollection)
			{
				Dictionary<string, List<TopicItemViewModel>> dic = new Dictionary<string, List<TopicItemViewModel>>();

				foreach (TopicItemViewModel itemViewModel in dataCollection.ChildViewModels)
				{
					if (!string.IsNullOrEmpty(itemViewModel.TemplateName))
					{
						if (!dic.ContainsKey(itemViewModel.TemplateName))
						{
							dic.Add(itemViewModel.TemplateName, new List<TopicItemViewModel> {itemViewModel});
						}
						else
						{
							dic[itemViewModel.TemplateName].Add(itemViewModel);
						}
					}
				}

				foreach (NameChangedCache nameChangedCache in NameChangedCache.CacheList)
				{
					if (dic.ContainsKey(nameChangedCache.OldName))
					{
						if (string.IsNullOrEmpty(nameChangedCache.NewName))
						{
							//新名字为空时 和置空模板一样
							foreach (TopicItemViewModel itemViewModel in dic[nameChangedCache.OldName])
							{
								itemViewModel.TemplateName = string.Empty;
							}

							dic.Remove(nameChangedCache.OldName);
						}
						else
						{
							List<TopicItemViewModel> list = dic[nameChangedCache.OldName];

							foreach (TopicItemViewModel itemViewModel in list)
							{
								itemViewModel.TemplateName = nameChangedCache.NewName;
							}

							dic.Remove(nameChangedCache.OldName);
							dic.Add(nameChangedCache.NewName, list);
						}
					}
				}
			}

			// Every child node must be a TopicTreeNodeViewModel, or the foreach cast throws.
			foreach (TopicTreeNodeViewModel childViewModel in treeNodeBaseViewModel.ChildViewModels)
			{
				UpdateTemplateSource(childViewModel);
			}
		}

		/// <summary>
		/// 更新模板资源
		/// </summary>
		public void UpdateTemplateSource()
		{
			// Refreshes the template dictionary first, then climbs to the root so that every grid
			// in the tree is updated, not only this one.
			TemplatesViewModel.UpdataDicTemplateName();

			TopicTreeNodeViewModel parent = Parent as TopicTreeNodeViewModel;

			while (parent.Parent is TopicTreeNodeViewModel)
			{
				parent = parent.Parent as TopicTreeNodeViewModel;
			}

			UpdateTemplateSource(parent);
		}

		#region 相关基础操作

		/// <summary>
		/// 判断名字是否重复
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool JudgeExistGroupName(string name)
		{
			// Compares the name with the names of the parent node's child nodes, not with this
			// grid's rows. It returns false when the parent is not a TopicTreeNodeViewModel or has
			// no children.
			bool isExist = false;

			if (Parent is TopicTreeNodeViewModel treeNodeViewModel)
			{
				if (treeNodeViewModel.ChildViewModels?.Count > 0)
				{
					foreach (var childViewModel in treeNodeViewModel.ChildViewModels)
					{
						if (childViewModel.Name == name)
						{
							isExist = true;
							break;
						}
					}
				}
			}

			return isExist;
		}

		/// <summary>
		/// With no reference row it makes an empty ReadOnly item named NewTagName plus one more
		/// than GetMaxNum (for example Item4 when GetMaxNum gives 3). Otherwise it clones the
		/// reference, numbers the name from the prefix GetIOTagFrontName gives, and copies
		/// DispatchConfig over.
		/// </summary>
		public virtual TopicItemViewModel CreateTagVariable(TopicItemViewModel refTagVariableViewModel)
		{
			try
			{
				if (refTagVariableViewModel == null)
				{
					var itemName = GetNewName(NewTagName, GetMaxNum(NewTagName) + 1);
					var item = GetItemViewModelFromItem(null);
					item.Name = itemName;
					item.RWModeSelectValue = "ReadOnly";
					
					return item;
				}

				var newTopicItem = refTagVariableViewModel.Clone();

				var name = GetIOTagFrontName(refTagVariableViewModel.Name);
				var itemViewModel = GetItemViewModelFromItem(newTopicItem);
				itemViewModel.Name = GetNewName(name, GetMaxNum(name) + 1);
				itemViewModel.DispatchConfig = refTagVariableViewModel.DispatchConfig;

				return itemViewModel;
			}
			catch (Exception)
			{
				throw;
			}
		}
		public override bool Insert(int insertIndex)
		{
			try
			{
				bool result = true;

				// The selected row, if there is one, is the pattern for the new row. A selected
				// row of another type makes the cast throw.
				var varList = CreateTagVariable((TopicItemViewModel)this.SelectedRow);

				if (varList == null)
				{
					Logger.Trace("插入变量时,新增的变量为null，不向下执行添加");
					return result = false;
				}

				// An index outside the grid appends the row at the end.
				if (insertIndex < 0 || insertIndex >= ChildViewModels.Count)
				{
					insertIndex = ChildViewModels.Count;
				}

				InsertChild(insertIndex, varList);

				return result;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 新增TopicItemViewModel
		/// </summary>
		public override bool Add()
		{
			try
			{
				bool result = true;

				var varList = CreateTagVariable((TopicItemViewModel)this.SelectedRow);

				if (varList == null)
				{
					Logger.Trace("新增变量时,新增的变量为null，不向下执行添加");
					return result = false;
				}

				AddChild(varList);

				return result;
			}
			catch (Exception)
			{
				throw;
			}

		}

		/// <summary>
		/// 删除指定的变量
		/// </summary>
		/// <param name="selectedBaseViewModel">仅删除指定的变量</param>
		public override bool Remove(BaseViewModel selectedBaseViewModel)
		{
			try
			{
				bool result = true;

				// A null selection removes nothing and returns false.
				if (selectedBaseViewModel == null)
				{
					return result = false;
				}

				RemoveChild(selectedBaseViewModel, true);

				return result;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 清除所有信息
		/// </summary>
		public override bool Clear()
		{
			try
			{
				ClearChilds();

				return true;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion

		#region 导入导出

		public override bool Import(string fileName, out string error)
		{
			return Import<TopicItemViewModel>(fileName, out error);
		}

		/// <summary>
		/// Rows already in the grid are cached first; the template file is merged into the template
		/// list; then the grid is cleared and filled from the file.
		/// </summary>
		public bool Import<T>(string fileName, out string error) where T : TopicItemViewModel
		{
			bool result = true;
			error = "";

			// Gives an empty string when the file name has no dot, and then File.Exists skips the
			// template step.
			string templateFile = GetTemplateFile(fileName);

			//缓存数据
			ObservableCollection<BaseViewModel> ChaceTasks = new ObservableCollection<BaseViewModel>();

			try
			{
				if (ChildViewModels.Count > 0)
				{
					foreach (BaseViewModel tagVariableViewModel in ChildViewModels)
					{
						ChaceTasks.Add(tagVariableViewModel);
					}
				}

				if (File.Exists(templateFile))
				{
					// The error string from this step is overwritten by the later row import.
					List<TemplateItemViewModel> temps =
						ImportAndExportHelper.Import<TemplateItemViewModel>(templateFile, TemplatesViewModel.ColumnInfos,
							out error);

					if (temps != null && temps.Count > 0)
					{
						// This query runs anew on each Contains, so templates added earlier in the
						// loop count as conflicts too.
						var names = from m in TemplatesViewModel.ChildViewModels select m.Name;

						foreach (var item in temps)
						{
							// Writes the imported values into the model and reads them back, so
							// the view model reflects its model.
							item.SaveModel();
							item.LoadModel();

							if (!names.Contains(item.Name))
							{
								TemplatesViewModel.AddChild(item);
							}
							else
							{
								//覆盖模板配置接口
								if (
									ScadaWorkbenchManager.AskQuestion(
										$"检测到导入的模板名称:{item.Name}与现有模板库冲突,是否覆盖？", null))
								{
									// The existing template is replaced only if the user agrees;
									// otherwise the imported one is dropped.
									BaseViewModel res =
										TemplatesViewModel.ChildViewModels.Where(m => m.Name == item.Name)
											.FirstOrDefault();

									TemplatesViewModel.RemoveChild(res, true);

									TemplatesViewModel.AddChild(item);
								}
							}
						}

						UpdateTemplateSource();
					}
				}

				// The grid is emptied before the rows are read in. If nothing comes back, the
				// cached rows are restored and false is returned.
				Clear();
				// 导入
				List<T> vars = ImportAndExportHelper.Import<T>(fileName, ColumnInfos, out error);
				if (vars == null || vars.Count <= 0)
				{
					if (ChaceTasks.Count > 0)
					{
						foreach (BaseViewModel tagVariableViewModel in ChaceTasks)
						{
							AddChild(tagVariableViewModel);
						}
					}

					return false;
				}

				// Renames duplicates as they arrive. A second "A" becomes "ARepeat1", and a third
				// becomes "ARepeat2" if CheckExistSameName finds ARepeat1 already in the table.
				Hashtable hashtable = new Hashtable();
				foreach (T var in vars)
				{
					if (hashtable.Contains(var.Name))
					{
						var i = 1;
						var tmpName = var.Name + "Repeat" + i;
						while (CheckExistSameName(hashtable, tmpName))
						{
							i++;
							tmpName = var.Name + "Repeat" + i;
						}
						var.Name = tmpName;
					}
					hashtable.Add(var.Name, var.Name);
					//变量是TopicItemViewModel类型的话
					if (var is TopicItemViewModel itemViewModel)
					{
						// Lets each imported row apply its DispatchConfig text to its settings.
						itemViewModel.SetSettingImport(itemViewModel.DispatchConfig);
					}
					AddChild(var);
				}

				error = error + @" 导入成功（共" + vars?.Count + "行）！";
				return result;
			}
			catch
			{
				// Restores the cached rows, then rethrows the exception to the caller.
				foreach (BaseViewModel tagVariableViewModel in ChaceTasks)
				{
					AddChild(tagVariableViewModel);
				}
				throw;
			}
		}

		/// <summary>
		/// Adds "Temp" to the part before the last dot: "vars.xlsx" gives "varsTemp.xlsx" and
		/// "a.b.csv" gives "a.bTemp.csv".
		/// </summary>
		private string GetTemplateFile(string str)
		{
			if (string.IsNullOrEmpty(str) || str.Split(new char[] { '.' }).Length < 2)
			{
				return string.Empty;
			}

			string[] strings = str.Split(new char[] { '.' });
			int length = strings.Length;

			strings[length - 2] = strings[length - 2] + "Temp";

			return string.Join(".", strings);
		}

		/// <summary>
		/// 导出变量及模板
		/// </summary>
		public override bool Export(string fileName, out string error)
		{
			try
			{
				string templateFile = GetTemplateFile(fileName);

				// The template file is written only when there are templates and the name has an
				// extension. Both exports must succeed, and error keeps only the template export's
				// message.
				if (TemplatesViewModel != null && TemplatesViewModel?.ChildViewModels.Count != 0 &&
				    !string.IsNullOrEmpty(templateFile))
				{
					bool result = ImportAndExportHelper.Export(fileName, ChildViewModels, ColumnInfos, out error);
					bool result1 = ImportAndExportHelper.Export(templateFile, TemplatesViewModel.ChildViewModels,
						TemplatesViewModel.ColumnInfos, out error);

					return result && result1;
				}

				return ImportAndExportHelper.Export(fileName, ChildViewModels, ColumnInfos, out error);

			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// 得到列信息
		/// </summary>
		/// <returns></returns>
		public virtual List<ColumnInfo> GetColumnInfos()
		{
			// The column order here sets the order of the export columns, and the rules check the
			// imported cells.
			List<ColumnInfo> cs = new List<ColumnInfo>();
			try
			{
				cs.Add(new ColumnInfo("Name", "变量名", typeof(string))
				{
					Rule = new NameRule()
				});
				cs.Add(new ColumnInfo("RWModeText", "读写模式", typeof(string))
				{
					Rule = new NotNullRule()
				});
				cs.Add(new ColumnInfo("TagPath", "关联变量", typeof(string)));	
				cs.Add(new ColumnInfo("DispatchConfig", "发送方式", typeof(string)));
				cs.Add(new ColumnInfo("StringDeadBand", "死区", typeof(string))
				{
					Rule = new DeadBandRule()
				});
				cs.Add(new ColumnInfo("TemplateName", "模板", typeof(string)));
				cs.Add(new ColumnInfo("CustomTopic", "自定义主题", typeof(string)));
				cs.Add(new ColumnInfo("Description", "描述", typeof(string)));
			}
			catch (Exception ex)
			{
				Logger.Exception(ex);
			}

			if (cs?.Count > 0)
			{
				//导入时构造视图模型所用的参数
				cs[0].ModelConstructParameters = new object[] { this, null};
			}
			return cs;
		}

		#endregion

		#region 内部类
		/// <summary>
		/// 死区字段判断
		/// </summary>
		public class DeadBandRule : IRule, IDisposable
		{
			/// <summary>
			/// Accepts "N/A" or any value that parses as a double of zero or more: "0.5" passes,
			/// while "-1" and "abc" fail with a message.
			/// </summary>
			private NotNullRule _notNullRule = new NotNullRule();

			public bool IsValidValue(object value, out string outMsg)
			{
				outMsg = string.Empty;
				try
				{
					if (_notNullRule.IsValidValue(value, out outMsg))
					{
						
						if (value.ToString() == "N/A")
							return true;

						//double类型只检查数值范围
						if (!double.TryParse(value.ToString(), out double temp) || temp<0)
						{
							outMsg = $"死区非法";
							return false;
						}
						

					}
					return true;
				}
				catch (Exception ex)
				{
					Logger.Exception(ex);
					return false;
				}
			}

			/// <summary>
			/// Releases the inner NotNullRule; the rule should not be used after this.
			/// </summary>
			public void Dispose()
			{
				_notNullRule = null;
			}
		}

		#endregion
	}
}
