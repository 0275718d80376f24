/*
 * Picker grid listing referenced objects that match an event's module and source types; the
 * checked rows become a semicolon-separated string of full paths. The constructor hides most
 * toolbar buttons and adds select-all, clear-all and invert commands. It then calls LoadModel,
 * which parses the incoming string into SelectedFullPaths, scans all reference objects into
 * _selectArgs and builds one row per match. Rows keep SelectedFullPaths in step as they are
 * checked, and SaveModel joins the list into EventArgs. Typing in the search box arms a timer that
 * raises DataGridChange; Search filters _selectArgs and rebuilds the rows.
 */
using ZALVIRIO.SCADA.Common.Command.CustomDelegate;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Common.Object;
using ZALVIRIO.SCADA.EventBus.Interface;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.Interfaces;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using ZALVIRIO.SCADA.UICommon.WindowManage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel
{
    public class SelectEventArgsViewModel : CustomDataGridViewModel
    {
        protected override bool IsModelMap { get; set; }
        private IEventInfo _eventInfo;

        /// <summary>
        /// Paths separated by ';' on entry; after SaveModel, the joined selection.
        /// </summary>
        public string EventArgs { get; set; }

        /// <summary>
        /// Rows add and remove their own full paths here; LoadModel replaces the list when
        /// EventArgs is non-empty.
        /// </summary>
        public List<string> SelectedFullPaths { get; set; } = new List<string>();

        /// <summary>
        /// Every match found by LoadModel, kept unfiltered so each Search filters from the full
        /// set.
        /// </summary>
        List<SelectArg> _selectArgs = new List<SelectArg>();

        /// <summary>
        /// Created on the first real search input; its callback runs on a thread-pool thread every
        /// 2000 ms.
        /// </summary>
        public Timer FilterTimer;
        public Task FilterTask;

        public const string DefaultSearchName = "搜索...";
        private string _searchName = DefaultSearchName;

        public SelectEventArgsViewModel(string eventArgs, IEventInfo eventInfo)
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

            EventArgs = eventArgs;
            _eventInfo = eventInfo;

            var selectAllCommand = new UICommand(new DelegateCommand(SelectAll), CanSelectAll, null, "全选")
            {
                IconType = IconType.FullScreen,
            };


            var cancelSelectAllCommand = new UICommand(new DelegateCommand(CancelSelectAll), CanCancelSelectAll, null, "取消全选")
            {
                IconType = IconType.ClearScreen,
            };

            var selectInvertCommand = new UICommand(new DelegateCommand(SelectInvert), CanSelectInvert, null, "反选")
            {
                IconType = IconType.Opposite
            };

            UICommands.Add(selectAllCommand);
            UICommands.Add(cancelSelectAllCommand);
            UICommands.Add(selectInvertCommand);

            // LoadModel runs last because it reads both EventArgs and _eventInfo stored above.
            _selectArgs = new List<SelectArg>();
            LoadModel();
        }

        #region 全选

        private bool CanSelectAll()
        {
            if (ChildViewModels.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Setting IsCheck through each row's property also adds that row's path to
        /// SelectedFullPaths.
        /// </summary>
        private object SelectAll(object[] paremeters)
        {
            foreach (var eventGroupViewModel in ChildViewModels)
            {
                var selectEventArgViewModel = eventGroupViewModel as SelectEventArgViewModel;
                selectEventArgViewModel.IsCheck = true;
            }

            return null;
        }

        #endregion

        #region 取消全选

        private bool CanCancelSelectAll()
        {
            if (ChildViewModels.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the paths of listed rows are removed; a path from the incoming EventArgs that
        /// matched no row stays in SelectedFullPaths and is saved again.
        /// </summary>
        private object CancelSelectAll(object[] paremeters)
        {
            foreach (var eventGroupViewModel in ChildViewModels)
            {
                var selectEventArgViewModel = eventGroupViewModel as SelectEventArgViewModel;
                selectEventArgViewModel.IsCheck = false;
            }

            return null;
        }

        #endregion

        #region 反选

        private bool CanSelectInvert()
        {
            if (ChildViewModels.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each row flips, so paths of unchecked rows are added and paths of checked rows removed.
        /// </summary>
        private object SelectInvert(object[] paremeters)
        {
            foreach (var eventGroupViewModel in this.ChildViewModels)
            {
                var selectEventArgViewModel = eventGroupViewModel as SelectEventArgViewModel;
                if (selectEventArgViewModel.IsCheck)
                {
                    selectEventArgViewModel.IsCheck = false;
                }
                else
                {
                    selectEventArgViewModel.IsCheck = true;
                }
            }
            return null;
        }

        #endregion 反选

        /// <summary>
        /// For view-model entries: the model must be a BaseObject, and Description is read
        /// dynamically; any failure, such as a missing member, leaves it empty.
        /// </summary>
        private void HandleViewModel(BaseViewModel viewModel)
        {
            if (!(viewModel.Model is BaseObject m))
            {
                return;
            }
            var description = string.Empty;
            try
            {
                description = ((dynamic)viewModel).Description;
            }
            catch (Exception)
            {
            }
            HandleModel(m, viewModel.Name, viewModel.FullName, description);
        }

        /// <summary>
        /// An object qualifies when its full path starts with the module name, or for any path when
        /// the module name starts with "Eap". One SelectArg is added per source type its class is
        /// assignable to, so an object matching two source types appears twice.
        /// </summary>
        private void HandleModel(BaseObject model, string name, string fullName, string description)
        {
            if (fullName.StartsWith(_eventInfo.ModuleName??"") ||  _eventInfo.ModuleName.StartsWith("Eap"))
            {
                foreach (var type in _eventInfo.SourceType)
                {
                    if (type.IsAssignableFrom(model.GetType()))
                    {
                        var isCheck = false;
                        if (SelectedFullPaths.Contains(fullName))
                        {
                            isCheck = true;
                        }
                        SelectArg tempArg = new SelectArg()
                        {
                            Model = model,
                            IsCheck = isCheck,
                            Name = name,
                            FullPathName = fullName,
                            Description = description
                        };
                        _selectArgs.Add(tempArg);
                    }
                }
            }

        }

        public override void LoadModel()
        {
            if (_eventInfo == null)
            {
                Logger.Warn("EventInfo为null");
                return;
            }

            // Without a module name or at least one source type nothing is listed and the grid
            // stays empty.
            if (string.IsNullOrEmpty(_eventInfo.ModuleName))
            {
                return;
            }

            if (_eventInfo.SourceType == null || !(_eventInfo.SourceType.Count > 0))
            {
                return;
            }

            if (!string.IsNullOrEmpty(EventArgs))
            {
                // Split keeps empty entries: "A;B" gives two paths, "A;;B" gives three including
                // an empty one.
                SelectedFullPaths = EventArgs.Split(new[] { ';' })?.ToList();
            }

            // For model objects the key is used as the full path; view models supply their own
            // FullName. Entries with an empty key or a null value are skipped.
            var allObjects = ScadaWindowManager.GetInstance<IReferenceAccess>().GetAllRefObjects();
            if (allObjects == null || !(allObjects.Count > 0))
            {
                return;
            }

            foreach (var keyValue in allObjects)
            {
                if (string.IsNullOrEmpty(keyValue.Key) || keyValue.Value == null)
                {
                    continue;
                }

                var model = keyValue.Value as BaseObject;
                if (model != null)
                {
                    HandleModel(model, model.Name, keyValue.Key, model.Description);
                    continue;
                }

                var viewModel = keyValue.Value as BaseViewModel;
                if (viewModel != null)
                {
                    HandleViewModel(viewModel);
                }
            }

            RefreshDataGrid(_selectArgs);
        }

        private void RefreshDataGrid(List<SelectArg> selectArgs)
        {
            // Sorted by full path, then name, then description, with the default string comparer;
            // the rows are cleared before rebuilding, so an empty result leaves an empty grid.
            var listSelectArgs = selectArgs.OrderBy(m => m.FullPathName).ThenBy(m => m.Name).ThenBy(m => m.Description).ToList();
            ChildViewModels.Clear();
            if (listSelectArgs == null || listSelectArgs.Count == 0)
            {
                return;
            }
            foreach (var selectArg in listSelectArgs)
            {
                BaseObject model = selectArg.Model;
                var selectArgsViewModel = new SelectEventArgViewModel(this, model)
                {
                    Name = selectArg.Name,
                    FullPathName = selectArg.FullPathName,
                    Description = selectArg.Description,
                    IsCheck = SelectedFullPaths.Contains(selectArg.FullPathName)
                };
                ChildViewModels.Add(selectArgsViewModel);
            }
        }

        public void Search()
        {
            try
            {
                // Case-insensitive substring match on name, full path or description, with null
                // names and descriptions treated as empty. Any exception is logged and the grid is
                // left as it was.
                var result = _selectArgs.Where(m =>
                    (m.Name ?? string.Empty).ToLower().Contains(SearchName.ToLower()) ||
                    m.FullPathName.ToLower().Contains(SearchName.ToLower()) ||
                    (m.Description ?? string.Empty).ToLower().Contains(SearchName.ToLower())).ToList();
                RefreshDataGrid(result);
            }
            catch (Exception exception)
            {
                Logger.Error("搜索出错:" + exception.Message);
            }
        }

        public string SearchName
        {
            get => _searchName;
            set
            {
                if (value == _searchName)
                {
                    return;
                }

                _searchName = value;
                SearchBarFilter(value);
            }
        }

        private void SearchBarFilter(string value)
        {
            // Empty input and the placeholder text neither create nor reset the timer, though a
            // timer already running keeps firing.
            if (string.IsNullOrEmpty(value) || value == DefaultSearchName)
            {
                return;
            }

            if (FilterTimer == null)
            {
                FilterTimer = new Timer(StartSearchBar, null, 2000, 2000);
            }
            // Each new value pushes the next tick back to 2000 ms, so a tick comes only after
            // typing pauses for two seconds; afterwards it repeats every 2000 ms.
            FilterTimer.Change(2000, 2000);
        }

        /// <summary>
        /// Raises DataGridChange only when the text differs from the last one handled and no
        /// earlier raise is still running, passing the search text as sender. Typing "pu" then
        /// "pump" within two seconds gives a single raise with "pump"; handlers run off the UI
        /// thread.
        /// </summary>
        private void StartSearchBar(object state)
        {
            var searchName = SearchName;
            if (searchName == FilerCacheString)
            {
                return;
            }

            if (FilterTask != null && !FilterTask.IsCompleted)
            {
                return;
            }
            FilerCacheString = searchName;

            FilterTask = new Task(() => {
                DataGridChange?.Invoke(SearchName, new EventArgs());

            });
            FilterTask.Start();
        }

        public event EventHandler DataGridChange;
        /// <summary>
        /// Last search text handed to DataGridChange; repeated ticks with the same text are
        /// skipped.
        /// </summary>
        public string FilerCacheString { get; set; }

        public override void SaveModel()
        {
            EventArgs = string.Empty;
            // Paths are joined in list order, e.g. checking A then B gives "A;B"; an empty list
            // gives an empty string.
            if (SelectedFullPaths != null && SelectedFullPaths.Count >= 0)
            {
                EventArgs = string.Join(";", SelectedFullPaths);
            }
        }
    }

    /// <summary>
    /// One matching object, kept so that filtering and rebuilding rows need not rescan the
    /// reference objects.
    /// </summary>
    public class SelectArg
    {
        public BaseObject Model { get; set; }

        public string Name { get; set; }

        public string FullPathName { get; set; }

        public string Description { get; set; }

        public bool IsCheck { get; set; }
    }
}
