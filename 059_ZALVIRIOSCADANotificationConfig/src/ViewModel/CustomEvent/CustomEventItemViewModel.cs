/*
 * Wraps a CustomEventItem as an editable data-grid row. The constructor attaches the model and
 * LoadModel copies its Name and Description into the row, edits change only the row, and SaveModel
 * writes them back. Name edits pass through IsUnique against the parent
 * CustomEventItemsViewModel's rows, and Description edits mark the row modified. Clone builds a
 * new row over a fresh model.
 */
using ZALVIRIO.SCADA.CustomEvent;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.View;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;

namespace ZALVIRIO.SCADA.NotificationConfig.ViewModel.CustomEvent
{
    public class CustomEventItemViewModel : BaseCustomDataGridRow
    {
        public bool ReadOnly { get; set; } = true;

        public CustomEventItemViewModel(CustomEventItem eventItem)
        {
            // A null item is replaced by an empty CustomEventItem, so the row starts with a model
            // for SaveModel to write to.
            if (eventItem == null)
                eventItem = new CustomEventItem();

            Model = eventItem;
            LoadModel();
        }

        public override void LoadModel()
        {
            if (Model == null)
                return;

            CustomEventItem ei = Model as CustomEventItem;
            // An item with a null Name loads nothing, so its Description is skipped too.
            if (ei.Name != null)
            {
                // This goes through the Name setter, so a name that fails IsUnique is not loaded.
                this.Name = ei.Name;
                this.Description = ei.Description;

            }
        }

        public object Clone()
        {
            // ReadOnly is not copied, so the clone starts with the default true.
            CustomEventItem ei = new CustomEventItem
            {
                Name = Name,
                Description = Description
            };
            return new CustomEventItemViewModel(ei);
        }

        /// <summary>
        /// 保存模型
        /// </summary>
        public override void SaveModel()
        {

            CustomEventItem ei = Model as CustomEventItem;
            if (ei == null)
            {
                Common.Log.Logger.Info("Model is Null");
                return;
            }
            try
            {
                ei.Name = Name;
                ei.Description = Description;

            }
            catch (Exception ex)
            {
                Common.Log.Logger.Exception(ex);
            }
        }


        [CustomDatagridCol(ColumnType.Text, "名称", "Name")]
        public override string Name
        {
            get { return base.Name; }
            // A refused value is dropped silently: setting "" or a name already in use leaves the
            // old Name in place.
            set { base.Name = IsUnique(value) ? value : base.Name; }
        }

        private string _description;
        [CustomDatagridCol(ColumnType.Text, "描述", "Description", MinWidth = 150)]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                // An equal value raises no notification and leaves IsModify unchanged.
                if (value != _description)
                {
                    _description = value;
                    OnPropertyChanged("Description");
                    this.IsModify = true;
                }
            }
        }

        private bool IsUnique(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            // Without a CustomEventItemsViewModel parent there is nothing to compare against, so
            // any non-empty name is accepted.
            CustomEventItemsViewModel eim = Parent as CustomEventItemsViewModel;
            if (eim == null)
                return true;

            // Each child is cast, so the parent must hold only CustomEventItemViewModel rows. A
            // match with any row's Name refuses the value, including this row's own Name if it is
            // listed there.
            foreach (var item in eim.ChildViewModels)
            {
                if (((CustomEventItemViewModel)item).Name == value)
                    return false;
            }

            return true;
        }

    }
}
