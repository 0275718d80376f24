/*
 * Wraps a RecipeServer as the root of a tree grid: loading adds a single
 * TreeNodeRecipeGroupViewModel built from the server, and saving asks that node to write its tree
 * back. A null server only logs a warning on load and on save, and no child is added.
 */
using ZALVIRIO.SCADA.Recipe;

using ZALVIRIO.SCADA.UICommon.ViewModel;

namespace ZALVIRIO.SCADA.RecipeConfig.ViewModel
{
    public class RecipeTreeDataGridViewModel : BaseCollectionViewModel<BaseViewModel>
    {
        public RecipeTreeDataGridViewModel(RecipeServer recipeServer)
            : base()
        {
            Model = recipeServer;
            LoadModel();
        }

        public override void LoadModel()
        {
            if (Model == null)
            {
                Common.Log.Logger.Warn($"RecipeServer is Null");
                return;
            }

            TreeNodeRecipeGroupViewModel recipeGroupViewModel = new TreeNodeRecipeGroupViewModel(Model as Recipe.RecipeServer);
            // SaveModel reads ChildViewModels[0] as this node, so it must stay the first child.
            AddChild(recipeGroupViewModel);

            IsModify = false;
        }

        public override void SaveModel()
        {
            if (Model == null)
            {
                Common.Log.Logger.Warn($"RecipeServer is Null");
                return;
            }

            (ChildViewModels[0] as TreeNodeRecipeGroupViewModel).SaveTree();

            IsModify = false;
        }
    }
}
