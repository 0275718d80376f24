/*
 * Presents an ObjectCollection of MES resource items as a data grid. Each item becomes a
 * UrlResourceViewModel or FileResourceViewModel row according to its MesResourceType. The
 * constructor hides four toolbar buttons, stores the collection as Model and calls LoadModel. Add
 * opens a modal AddMesResourceWindow to choose the name, type and description before creating a
 * row. Remove drops a row, and neither Add nor Remove touches the collection. SaveModel rebuilds
 * the collection from the rows in their current order.
 */
using System;
using System.Windows;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Resource;
using ZALVIRIO.SCADA.Resource.MesResource;
using ZALVIRIO.SCADA.ResourceConfig.View;
using ZALVIRIO.SCADA.UICommon;
using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.ResourceConfig.ViewModel
{
    public class MesResourceItemsViewModel : CustomDataGridViewModel
    {
        public MesResourceItemsViewModel(ObjectCollection<MesConfigGroup, BaseMesResourceItem> connetion)
        {
            Model = connetion;
            HiddenToolInsetButton = true;
            HiddenToolBatchAddButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolInputButton = true;
            LoadModel();
        }

        public override void LoadModel()
        {
            if (Model is ObjectCollection<MesConfigGroup, BaseMesResourceItem> resource)
            {
                // An empty collection adds no rows.
                if (resource.Count <= 0)
                {
                    return;
                }
                foreach (BaseMesResourceItem mesResour in resource)
                {
                    BaseViewModel item = null;
                    // Items whose type is neither MesUrlResource nor File get no row. SaveModel
                    // rebuilds the collection from rows only, so such items are not written back.
                    switch (mesResour.MesResourceType)
                    {
                        case MesResourceType.MesUrlResource:
                            item = new UrlResourceViewModel(mesResour as MesUrlResource);
                            break;
                        case MesResourceType.File:
                            item = new FileResourceViewModel(mesResour as FileResource);
                            break;
                    }
                    if (item != null)
                    {
                        item.Parent = this;
                        AddChild(item);
                    }
                }
            }
            else
            {
                Logger.Info("Model is Null");
            }
        }

        /// <summary>
        /// Returns false when Creat yields null. That happens when the dialog is not saved, when
        /// the chosen type has no case, or when the final name is empty.
        /// </summary>
        public override bool Add()
        {
            try
            {
                var mesResource = Creat();
                if (mesResource == null)
                {
                    Logger.Info("新增mes服务器时，MES服务器创建失败");
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        private MesResourceBaseItemViewModel Creat()
        {
            MesResourceBaseItemViewModel item = null;
            try
            {
                // The dialog starts with a suggested name, the URL type and an empty description.
                // The name is "MesResource" joined with one more than GetMaxNum reports for that
                // prefix.
                AddMesResourceViewModel addMesResource = new AddMesResourceViewModel(GetNewName("MesResource", GetMaxNum("MesResource") + 1), MesResourceType.MesUrlResource, "");
                AddMesResourceWindow window = new AddMesResourceWindow(addMesResource) { Owner = Application.Current.MainWindow };
                // ShowDialog blocks until the window closes, and the user's choices are then read
                // back from addMesResource.
                window.ShowDialog();
                // Only a saved dialog creates a row; closing without saving leaves item null.
                if (addMesResource.IsSave)
                {
                    switch (addMesResource.MesResourceType)
                    {
                        case MesResourceType.MesUrlResource:
                            // Each type starts from a fresh, empty model. Only the name and
                            // description from the dialog are carried over below.
                            item = new UrlResourceViewModel(new MesUrlResource());
                            break;
                        case MesResourceType.File:
                            item = new FileResourceViewModel(new FileResource());
                            break;
                    }
                }
                if (item != null)
                {
                    // If CheckNameValid rejects the name, GetNewName replaces it with a numbered
                    // variant that uses the typed name as its prefix.
                    if (!CheckNameValid(addMesResource.Name))
                    {
                        addMesResource.Name = GetNewName(addMesResource.Name, GetMaxNum(addMesResource.Name) + 1);
                    }
                    item.Name = addMesResource.Name;
                    // An empty name returns null before the row is added, so Add reports failure.
                    if (string.IsNullOrEmpty(item.Name))
                    {
                        return null;
                    }
                    item.Description = addMesResource.Description;
                    item.Parent = this;
                    // The new row stays in the grid only until SaveModel adds its model to the
                    // collection.
                    this.AddChild(item);
                }
            }
            catch
            {
                throw;
            }
            return item;
        }

        public override void SaveModel()
        {
            if (Model is ObjectCollection<MesConfigGroup, BaseMesResourceItem> resource)
            {
                // Cleared first so removed rows disappear from the collection and kept ones are
                // not added twice.
                resource.Clear();
                if (ChildViewModels?.Count > 0)
                {
                    foreach (var child in ChildViewModels)
                    {
                        // Each row saves its edits into its model before that model is re-added.
                        child.SaveModel();
                        if (child.Model is BaseMesResourceItem mesResource)
                        {
                            resource.Add(mesResource);
                        }
                    }
                }
            }
            else
            {
                Logger.Info("Model is Null");
            }
        }

        /// <summary>
        /// Returns false only for a null argument. Any other argument returns true, even when it is
        /// not a MesResourceBaseItemViewModel and nothing is removed.
        /// </summary>
        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                if (selectedBaseViewModel == null)
                {
                    return false;
                }
                MesResourceBaseItemViewModel item = selectedBaseViewModel as MesResourceBaseItemViewModel;
                if (item != null)
                {
                    RemoveChild(item);
                }
                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }


    }
}
