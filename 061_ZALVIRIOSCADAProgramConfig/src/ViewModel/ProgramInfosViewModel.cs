/*
 * Provides a grid over a group's program items. LoadModel wraps each IProgramItem in a
 * ProgramInfoViewModel child row. SaveModel clears the collection and refills it, in row order,
 * from each row's Model after that row has saved. Add either creates a fresh item named from the
 * prefix "script" or clones the selected row under a new name. NewUserName makes names unique by
 * appending a number and stepping it up until VerifyName finds no row with that name.
 */
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Log;
using ZALVIRIO.SCADA.Program;
using ZALVIRIO.SCADA.UICommon.AutoUI.UIAttribute;
using ZALVIRIO.SCADA.UICommon.ViewModel;
using System;

namespace ZALVIRIO.SCADA.ProgramConfig.ViewModel
{
    public class ProgramInfosViewModel : CustomDataGridViewModel
    {
        public ObjectCollection<ProgramGroup, IProgramItem> Infos { get; set; }
        /// <summary>
        /// Returns null when the parent is not a ProgramInfoTreeNode.
        /// </summary>
        internal ProgramInfoTreeNode TreeNodeViewModel { get => Parent as ProgramInfoTreeNode; }

        protected override bool IsModelMap { get; set; } = true;

        public ProgramInfosViewModel(ObjectCollection<ProgramGroup, IProgramItem> infos)
        {
            Infos = infos;
            Model = Infos;
            HiddenToolInsetButton = true;
            HiddenToolOutPutButton = true;
            HiddenToolInputButton = true;
            HiddenToolBatchAddButton = true;
            LoadModel();
        }

        public override void LoadModel()
        {
            var infos = Model as ObjectCollection<ProgramGroup, IProgramItem>;
            if (infos == null)
            {
                Logger.Info("Model is Null");
                return;
            }
            // An empty collection leaves the grid with no rows.
            if (infos.Count > 0)
            {
                foreach (var info in infos)
                {
                    ProgramInfoViewModel programInfoViews = new ProgramInfoViewModel(info);
                    AddChild(programInfoViews);
                }
            }
        }

        public override void SaveModel()
        {
            var infos = Model as ObjectCollection<ProgramGroup, IProgramItem>;
            if (infos == null)
            {
                Logger.Trace("Model is Null");
                return;
            }
            // Clearing first and refilling only from rows makes rows deleted in the grid disappear
            // from the model, and the saved order follows the grid. A row whose Model is not an
            // IProgramItem is dropped.
            infos.Clear();
            if (ChildViewModels?.Count > 0)
            {
                foreach (var item in ChildViewModels)
                {
                    item.SaveModel();
                    var model = item.Model as IProgramItem;
                    if (model != null)
                    {
                        infos.Add(model);
                    }
                }
            }
        }

        public override bool Add()
        {
            try
            {
                // A null SelectedRow casts to null and leads to a fresh item. A selected row of
                // another view-model type makes the cast throw InvalidCastException.
                var info = CreateUser((ProgramInfoViewModel)SelectedRow);
                if (info == null)
                {
                    Logger.Trace("新增用户时,新增的变量为null，不向下执行添加");
                    return false;
                }
                // For a cloned row, this is the point where the new row joins the grid, because
                // CreateUser returns it without adding it.
                AddChild(info);
            }
            catch (Exception)
            {
                throw;
            }
            return true;
        }

        public override bool Remove(BaseViewModel selectedBaseViewModel)
        {
            try
            {
                if (selectedBaseViewModel == null)
                {
                    return false;
                }
                // A non-null row of any other type is left in place, but the method still returns
                // true.
                if (selectedBaseViewModel is ProgramInfoViewModel)
                {
                    RemoveChild(selectedBaseViewModel, true);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return true;
        }

        private ProgramInfoViewModel CreateUser(ProgramInfoViewModel refProgramInfoViewModel)
        {
            ProgramInfoViewModel programInfoViewModel;
            try
            {
                string name = string.Empty;
                if (refProgramInfoViewModel == null)
                {
                    // With no selection, the name is "script" plus the first free number from 1.
                    // For example, if script1 exists, the result is script2.
                    name = NewUserName("script", 1);
                }
                else
                {
                    // The clone is cast to IProgramItem and wrapped in a new row view model, so
                    // the copy does not share the selected row's view model.
                    IProgramItem programItem = (IProgramItem)refProgramInfoViewModel.Clone();
                    refProgramInfoViewModel = GetItemViewModelFromItem(programItem);
                    string nameFront = GetIOTagFrontName(refProgramInfoViewModel.Name);

                    // Numbering starts one above GetMaxNum's result for the prefix that
                    // GetIOTagFrontName takes from the name. NewUserName then moves higher if that
                    // name is already used.
                    name = NewUserName(nameFront, GetMaxNum(nameFront) + 1);
                    refProgramInfoViewModel.Name = name;
                    // The cloned row returns here without Used being set and without being added
                    // to the grid.
                    return refProgramInfoViewModel;
                }
                ProgramItem programs = new ProgramItem
                {
                    Name = name,
                    ParaCheckExpress = string.Empty
                };

                programInfoViewModel = new ProgramInfoViewModel(programs) { Used = true };

                AddChild(programInfoViewModel);
            }
            catch (Exception)
            {
                throw;
            }
            return programInfoViewModel;
        }

        public string NewUserName(string name, long num)
        {
            string newname = name;
            // Only the local name is defaulted. The recursive call passes the original newname, so
            // each retry defaults to "user" again. For example, ("", 3) with user3 taken gives
            // user4.
            if (newname == null || newname.Trim() == "")
                name = "user";
            try
            {
                // Trace for ("script", 1) when script1 and script2 exist: script1 fails, the call
                // recurses with 2, script2 fails, it recurses with 3, and the result is script3.
                // Recursion depth grows by one for each taken name.
                name += num.ToString().Trim();
                if (!VerifyName(name))
                {
                    name = NewUserName(newname, num + 1);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return name;
        }

        bool VerifyName(string name)   //验证输入名表达式的名称是否有重复
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            // The name check uses string equality, which is case-sensitive, against every current
            // row, including a row just added.
            foreach (var item in ChildViewModels)
            {
                if (item.Name == name)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A null item is replaced by a blank ProgramItem, so the method always returns a row.
        /// </summary>
        public virtual ProgramInfoViewModel GetItemViewModelFromItem(IProgramItem programItem)
        {
            if (programItem == null)
            {
                programItem = new ProgramItem();
            }
            return new ProgramInfoViewModel(programItem);
        }
    }
}
