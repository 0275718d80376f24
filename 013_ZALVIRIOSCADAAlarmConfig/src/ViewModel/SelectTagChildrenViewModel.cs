/*
 * Backs a checkable tag-picker grid. The constructor hides most toolbar buttons and builds a
 * DataColumnInfo from every reference object whose full name starts with "Tag" or "IO". Entries
 * are pre-checked if they appear in the supplied path list, and LoadModel turns them into rows
 * sorted by full name. Rows live in two places: a master list, and ChildViewModels, which shows
 * the current filter. Typing into SearchName arms a repeating 2-second timer that raises
 * DataGridChange on a task when the text has changed. Search filters the master list into the
 * grid, and SaveModel rebuilds the checked paths from all rows.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.HDA.ExtensionData;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVIRIO.SCADA.AlarmConfig.ViewModel
{
    public class SelectTagChildrenViewModel : UICommon.ViewModel.CustomDataGridViewModel
    {
        #region Member
        /// <summary>
        /// 筛选的定时器
        /// </summary>
        public Timer FilterTimer;
        /// <summary>
        /// Holds the last search-notification task. StartSearchBar will not start another while
        /// this one is still running.
        /// </summary>
        public Task FilterTask;

        protected override bool IsModelMap { get; set; }

        public string EventArgs { set; get; }

        /// <summary>
        /// 选中的FullPath
        /// </summary>
        public List<string> SelectedFullPaths { get; set; } = new List<string>();
        #region ViewModel集合
        /// <summary>
        /// This is the unfiltered master list of rows. Search reads from it and SaveModel writes
        /// from it, while ChildViewModels holds only the rows currently shown.
        /// </summary>
        private readonly List<SelectArgViewModel> _selectArgs = new List<SelectArgViewModel>();

        #endregion

        public const string DefaultSearchName = "";
        private string _searchName = DefaultSearchName;
        #endregion
        #region Construct
        public SelectTagChildrenViewModel(List<string> selects)
        {
            HiddenToolPanel = false;
            HiddenToolAddButton = true;
            HiddenToolDeleteButton = true;
            HiddenToolInsetButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolSaveButton = true;
            HiddenToolTemplateButton = true;
            HiddenToolClearButton = true;
            // The selection list must be assigned before GetColumnInfo, which reads it to
            // pre-check rows. A null list would make that Contains call throw.
            this.SelectedFullPaths = selects;
            Model = GetColumnInfo();
            UICommon.Interfaces.UICommand cmd = new UICommon.Interfaces.UICommand(SelectAll, CanSelectAll, null, "全选")
            {
                IconType = IconType.SelectAll
            };

            UICommon.Interfaces.UICommand cmdCancelSelectAll = new UICommon.Interfaces.UICommand(CancelSelectAll, CanCancelSelectAll, null, "取消全选")
            {
                IconType = IconType.CancelSelectAll
            };
            UICommon.Interfaces.UICommand cmdSelectInvert = new UICommon.Interfaces.UICommand(SelectInvert, CanSelectInvert, null, "反选")
            {
                IconType = IconType.SelectInvert
            };
            UICommands.Add(cmd);
            UICommands.Add(cmdCancelSelectAll);
            UICommands.Add(cmdSelectInvert);
            LoadModel();
        }
        #endregion

        private DataColumnInfo GetColumnInfo()
        {
            DataColumnInfo model = new DataColumnInfo();

            // Only objects whose full name starts with "Tag" or "IO" are taken. The first object
            // seen for a given full name wins, and later ones are skipped.
            var tags = UICommon.WindowManage.ScadaWindowManager.GetInstance<IReferenceAccess>().GetAllRefObjects();

            foreach (var refobj in tags.Values)
            {
                if (!refobj.FullName.StartsWith("Tag") && !refobj.FullName.StartsWith("IO"))
                {
                    continue;
                }

                if (!model.DataInfos.ContainsKey(refobj.FullName))
                {
                    if (refobj is Common.ITag)
                    {
                        var liTag = refobj as Common.ITag;

                        model.DataInfos.Add(liTag.FullName, new ColumnDataFormatter
                        {
                            FullName = liTag.FullName,
                            IsCheck = SelectedFullPaths.Contains(liTag.FullName),
                            Name = liTag.Name,
                            DataType = liTag.ValueType.ToString(),
                            Description = liTag.Description
                        });
                    }
                    else if (refobj is UICommon.ViewModel.BaseViewModel)
                    {
                        var baseVm = refobj as UICommon.ViewModel.BaseViewModel;
                        if (baseVm.Model is Common.ITag)
                        {
                            var tag = baseVm.Model as Common.ITag;
                            model.DataInfos.Add(baseVm.FullName, new ColumnDataFormatter
                            {
                                FullName = baseVm.FullName,
                                IsCheck = SelectedFullPaths.Contains(baseVm.FullName),
                                Name = baseVm.Name,
                                DataType = tag.ValueType.ToString(),
                                Description = tag.Description
                            });
                        }
                    }
                }
            }
            return model;
        }

        #region Command
        private bool CanSelectAll()
        {
            // The three commands are enabled only while the grid shows at least one row.
            if (ChildViewModels.Count > 0)
            {
                return true;
            }
            return false;
        }
        private object SelectAll(object[] paremeters)
        {
            // These commands act on ChildViewModels, so after a search only the visible rows
            // change, and hidden rows keep their check state.
            foreach (var child in ChildViewModels)
            {
                (child as SelectArgViewModel).IsCheck = true;
            }
            return null;
        }
        private bool CanCancelSelectAll()
        {
            if (ChildViewModels.Count > 0)
            {
                return true;
            }
            return false;
        }
        private object CancelSelectAll(object[] paremeters)
        {
            foreach (var child in ChildViewModels)
            {
                (child as SelectArgViewModel).IsCheck = false;
            }
            return null;
        }
        private bool CanSelectInvert()
        {
            if (ChildViewModels.Count > 0)
            {
                return true;
            }
            return false;
        }
        private object SelectInvert(object[] paremeters)
        {
            foreach (var child in ChildViewModels)
            {
                var baseView = child as SelectArgViewModel;
                if (baseView.IsCheck)
                {
                    baseView.IsCheck = false;
                }
                else
                {
                    baseView.IsCheck = true;
                }
            }
            return null;
        }
        #endregion

        public override void LoadModel()
        {
            var list = Model as DataColumnInfo;
            if (list == null)
            {
                Logger.Warn("Model为null");
                return;
            }
            try
            {
                // Rows are ordered by full name and added both to the grid and to the master list.
                var ordered =
                    list.DataInfos.OrderBy(m => m.Value.FullName).Select(m => m.Value).ToList();
                
                foreach (var item in ordered)
                {
                    var vm = new SelectArgViewModel(this, item);//回调改变该类的此控件
                    AddChild(vm);
                    _selectArgs.Add(vm);
                }
            }
            catch (Exception e)
            {
                Logger.Error("SelectArgsViewModel LoadModel Error:" + e.Message);
            }
        }
        /// <summary>
        /// Rebuilds both SelectedFullPaths and DataInfos from all rows in _selectArgs.
        /// Rows hidden by an active search filter are kept in both.
        /// </summary>
        public override void SaveModel()
        {
            //ViewModel to Model
            SelectedFullPaths.Clear();
            var model = Model as DataColumnInfo;
            model.DataInfos.Clear();
            foreach (var child in _selectArgs)
            {
                child.SaveModel();
                var info = child.Model as ColumnDataFormatter;
                if (info.IsCheck)
                {
                    SelectedFullPaths.Add(info.FullName);
                }
                // Assigning by indexer overwrites any existing key, so if two rows share a full
                // name the last one wins.
                model.DataInfos[info.FullName] = info;
            }
        }
        /// <summary>
        /// 查询名称 控制
        /// </summary>
        public string SearchName
        {
            get => _searchName;
            set
            {
                if (!Equals(value, _searchName))
                {
                    _searchName = value;
                    // Each change only reschedules the timer. The filtering itself happens through
                    // the DataGridChange handlers.
                    SearchBarFilter(value);
                }
            }
        }

        /// <summary>
        /// 刷新界面显示
        /// </summary>
        /// <param name="selectArgs"> 需要刷新的列表 </param>
        private void RefreshDataGrid(List<SelectArgViewModel> selectArgs)
        {
            // The sort key is full name, then name, then description. The grid is cleared before
            // the empty check, so an empty match leaves the grid empty.
            var sortList = selectArgs
                .OrderBy(m => m.FullName)
                .ThenBy(m => m.Name)
                .ThenBy(m => m.Description)
                .ToList();

            ChildViewModels.Clear();
            if (sortList == null || sortList.Count == 0)
            {
                return;
            }

            foreach (var childVm in sortList)
            {
                ChildViewModels.Add(childVm);
            }
        }

        /// <summary>
        /// 搜索
        /// </summary>
        public void Search()
        {
            //d: 从本地列表中,筛选出符合名字的ViewModel
            try
            {
                // Matching is case-insensitive on name, full name or description, so "ai" matches
                // "AI_01". An empty search keeps every row. A null field throws, and the error is
                // caught and logged.
                var filteredVMs = _selectArgs
                                  .Where(m => m.Name.ToLower().Contains(SearchName.ToLower()) ||
                                              m.FullName.ToLower().Contains(SearchName.ToLower()) ||
                                              m.Description.ToLower().Contains(SearchName.ToLower()))
                                  .ToList();

                RefreshDataGrid(filteredVMs);
            }
            catch (Exception e)
            {
                Logger.Error("搜索出错:" + e.Message);
            }
        }
        private void SearchBarFilter(string value)
        {
            // An empty search text arms nothing. If a timer is already running, its next tick
            // still sees the change and reports the cleared text.
            if (string.IsNullOrEmpty(value) || value == DefaultSearchName)
            {
                return;
            }
            if (FilterTimer == null)
            {
                // The timer first fires after 2 seconds and then every 2 seconds.
                FilterTimer = new Timer(StartSearchBar, null, 2000, 2000);
            }

            // Each keystroke pushes the next tick 2 seconds out, so a burst of typing triggers one
            // search.
            FilterTimer.Change(2000, 2000);
        }

        /// <summary>
        /// 定时器触发函数
        /// </summary>
        /// <param name="state"> </param>
        private void StartSearchBar(object state)
        {
            var curContent = SearchName;
            // Repeating ticks with unchanged text stop here. This keeps the timer running without
            // redundant notifications.
            if (curContent == FilerCacheString)
            {
                return;
            }
            // If a notification is still running, the cache is left unchanged, so the next tick
            // retries with the latest text.
            if (FilterTask != null && !FilterTask.IsCompleted)
            {
                return;
            }
            FilerCacheString = curContent;
            // The event fires on a task thread rather than the timer thread. Handlers receive the
            // current SearchName as the sender.
            FilterTask = new Task(() =>
            {
                DataGridChange?.Invoke(SearchName, new EventArgs());
            });
            FilterTask.Start();
        }

        /// <summary>
        /// 数据变化的事件
        /// </summary>
        public event EventHandler DataGridChange;

        /// <summary>
        /// 搜索栏的缓存
        /// </summary>
        public string FilerCacheString { get; set; }
    }
}
