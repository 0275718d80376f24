/*
 * Binds a DataCheckCollection to an editable grid. The constructor hides the insert, batch-add,
 * Input and OutPut tool buttons and then loads one DataCheckItemViewModel row per item. Add
 * appends a row named from the "DataCheck" prefix, and Remove accepts only item rows. SaveModel
 * empties the collection and refills it from the rows, so reordering and deletions reach the
 * collection only on save.
 */
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.DataCheck;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.DataCheckConfig.ViewModel
{
    /// <summary>
    /// Grid of one group's data check items; SaveModel refills the group's items from the rows in
    /// grid order.
    /// </summary>
    public class DataCheckDatagridViewModel : CustomDataGridViewModel
    {
        protected override bool IsModelMap { get; set; } = true;

        public DataCheckDatagridViewModel(DataCheckCollection dataCheckItems)
        {
            Model = dataCheckItems;
            NewTagName = "DataCheck";
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolInputButton = true;
            HiddenToolOutPutButton = true;
            LoadModel();
        }

        public override void LoadModel()
        {
            // Without a collection nothing is loaded; the case is only logged.
            if (!(Model is DataCheckCollection items))
            {
                Logger.Info("Model is Null");
                return;
            }
            foreach (DataCheckItem item in items)
            {
                AddChild(new DataCheckItemViewModel(this, item));
            }
        }

        public override void SaveModel()
        {
            if (!(Model is DataCheckCollection items))
            {
                Logger.Info("Model is Null");
                return;
            }
            // The collection is cleared first so that rows removed from the grid drop out; the
            // rows then re-add their items in grid order.
            items.Clear();
            foreach (var row in ChildViewModels)
            {
                row.SaveModel();
                // Each row saves before its Model is read, and a row whose Model is not a
                // DataCheckItem is left out of the collection.
                if (row.Model is DataCheckItem item)
                {
                    items.Add(item);
                }
            }
        }

        public override bool Add()
        {
            var row = new DataCheckItemViewModel(this, null);
            // The name joins the prefix with one more than the number GetMaxNum returns for that
            // prefix.
            row.Name = GetNewName(NewTagName, GetMaxNum(NewTagName) + 1);
            AddChild(row);
            return true;
        }

        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            // Rows of any other type are refused with false and stay in the grid.
            if (!(selectedBaseViewModel is DataCheckItemViewModel))
            {
                return false;
            }
            RemoveChild(selectedBaseViewModel, true);
            return true;
        }
    }
}
