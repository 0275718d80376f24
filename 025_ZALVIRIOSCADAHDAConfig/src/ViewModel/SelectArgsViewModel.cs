/*
 * Builds a check-list grid over the ColumnDataFormatter entries of a DataColumnInfo, one
 * SelectArgViewModel row per entry in order of full name. The rows keep SelectedFullPaths current
 * through their IsCheck setters, so the select-all, clear, invert and select-by-device commands
 * only flip row flags. SaveModel rebuilds the model's DataInfos dictionary from the rows, keyed by
 * full name.
 */
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.HDA.ExtensionData;
using ZALVIRIO.SCADA.UICommon.Interfaces;

namespace ZALVIRIO.SCADA.HDAConfig.ViewModel
{
    public class SelectArgsViewModel : CustomDataGridViewModel
    {
        protected override bool IsModelMap { get; set; }
        private string _DeviceFullName = "";
        public string EventArgs { get; set; }
        /// <summary>
        /// Initialized at declaration so the list exists before LoadModel, run from the
        /// constructor, creates rows that add to it.
        /// </summary>
        public List<String> SelectedFullPaths { get; set; } = new List<String>();

        public SelectArgsViewModel(DataColumnInfo dataColumnInfo, string DeviceFullName = "") : base()
        {
            // The listed standard toolbar buttons are hidden while the panel itself stays shown,
            // so the commands added below fill the toolbar.
            this.HiddenToolPanel = false;
            this.HiddenToolAddButton = true;
            this.HiddenToolDeleteButton = true;
            this.HiddenToolInsetButton = true;
            this.HiddenToolInputButton = true;
            this.HiddenToolOutPutButton = true;
            this.HiddenToolBatchAddButton = true;
            this.HiddenToolSaveButton = true;
            this.HiddenToolTemplateButton = true;
            this.HiddenToolClearButton = true;
            // Stored before LoadModel and later used as a substring filter by SelectDevice.
            this._DeviceFullName = DeviceFullName;
            base.Model = dataColumnInfo;
            UICommand uICommandSelectAll = new UICommand(new Common.Command.CustomDelegate.DelegateCommand(SelectAll), CanSelectAll, null, "全选") { IconType = IconType.BasicDelete };
            UICommand uICommandCancelSelectAll = new UICommand(new Common.Command.CustomDelegate.DelegateCommand(CancelSelectAll), CanCancelSelectAll, null, "取消全选") { IconType = IconType.Invalid };

            UICommand uICommandSelectInvert = new UICommand(new Common.Command.CustomDelegate.DelegateCommand(SelectInvert), CanSelectInvert, null, "反选") { IconType = IconType.RecentlyWatched};
            // Passing null for the can-execute check leaves this command without the row-count
            // guard the other three have.
            UICommand uICommand = new UICommand(new Common.Command.CustomDelegate.DelegateCommand(SelectDevice), null, null, "选中设备下的变量") { IconType = IconType.Device};
            base.UICommands.Add(uICommandSelectAll);
            base.UICommands.Add(uICommandCancelSelectAll);
            base.UICommands.Add(uICommandSelectInvert);
            base.UICommands.Add(uICommand);

            LoadModel();
        }

        private bool CanSelectAll()
        {
            // Select all, cancel and invert are enabled only when there is at least one row.
            if (base.ChildViewModels.Count > 0)
                return true;
            return false;
        }

        private object SelectAll(object[] paremeters)
        {
            // Assumes every child is a SelectArgViewModel, which holds for the rows LoadModel
            // adds; each assignment goes through the setter and updates SelectedFullPaths.
            foreach (BaseViewModel child in base.ChildViewModels)
            {
                ((child as SelectArgViewModel).IsCheck) = true;
            }
            return null;
        }
        private bool CanCancelSelectAll()
        {
            if (base.ChildViewModels.Count > 0)
                return true;
            return false;
        }
        private object CancelSelectAll(object[] paremeters)
        {
            foreach (BaseViewModel child in base.ChildViewModels)
            {
                ((child as SelectArgViewModel).IsCheck) = false;
            }
            return null;
        }
        private bool CanSelectInvert()
        {
            if (base.ChildViewModels.Count > 0)
                return true;
            return false;
        }
        private object SelectInvert(object[] paremeters)
        {
            // Each row flips through its setter, e.g. rows A checked and B unchecked end with A
            // removed from and B added to SelectedFullPaths.
            foreach (BaseViewModel child in base.ChildViewModels)
            {
                SelectArgViewModel selectArgViewModel = (child as SelectArgViewModel);
                if(selectArgViewModel.IsCheck==true)
                {
                    selectArgViewModel.IsCheck = false;
                }
                else
                {
                    selectArgViewModel.IsCheck = true;
                }
            }
            return null;
        }
        private object SelectDevice(object[] paremeters)
        {
            foreach (BaseViewModel child in base.ChildViewModels)
            {
                SelectArgViewModel selectArgViewModel = (child as SelectArgViewModel);
                // Matching is a plain case-sensitive substring test on the full path, so any row
                // whose path contains the device name is checked; no row is unchecked here.
                if (selectArgViewModel.FullPathName.Contains(_DeviceFullName))
                {
                    selectArgViewModel.IsCheck = true;
                }
            }
            return null;
        }

        public override void LoadModel()
        {
            DataColumnInfo model = base.Model as DataColumnInfo;
            if (model == null)
            {
                Common.Log.Logger.Warn("Model为null");
                return;
            }
            try
            {
                // Rows follow the FullName order of the dictionary values, not the key order.
                List<ColumnDataFormatter> collection = (from m in model.DataInfos.OrderBy((KeyValuePair<string, ColumnDataFormatter> m) => m.Value.FullName)
                                                              select m.Value).ToList();



                foreach (var item in collection)
                {
                    BaseViewModel baseViewModel = new SelectArgViewModel(this, item);
                    base.AddChild(baseViewModel);
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged; rows added before it stay in the grid.
                Common.Log.Logger.Error("SelectArgsViewModel LoadModel Error:" + ex.Message);
            }
        }
        public override void SaveModel()
        {
            DataColumnInfo model = base.Model as DataColumnInfo;
            // Emptying first works because every row keeps its ColumnDataFormatter and re-adds it
            // below.
            model.DataInfos.Clear();
            foreach (BaseViewModel baseViewModel in base.ChildViewModels)
            {
                baseViewModel.SaveModel();
                    ColumnDataFormatter columnDataFormatter = baseViewModel.Model as ColumnDataFormatter;
                    // Entries are keyed by FullName, so two rows with the same full path leave
                    // only the later one.
                    model.DataInfos[columnDataFormatter.FullName] = columnDataFormatter;
                
            }
        }
    }
}
