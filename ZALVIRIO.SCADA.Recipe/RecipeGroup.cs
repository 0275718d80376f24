/*
 * Forms a tree of recipe groups, each holding sub-groups and recipes. Both collections are created
 * on first read with the group as owner. Name lookup, keys and values list sub-groups before
 * recipes, and AllRecipes walks the whole tree.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVIRIO.SCADA.Common.Collection;
using ZALVIRIO.SCADA.Common.Object;

namespace ZALVIRIO.SCADA.Recipe
{
    /// <summary>
    /// 配方组：子组与配方
    /// </summary>
    public class RecipeGroup : BaseObjCollection<IBaseObject>
    {
        private ObjectCollection<RecipeGroup, RecipeGroup> _recipeGroups;
        private ObjectCollection<RecipeGroup, Recipe> _recipes;

        public ObjectCollection<RecipeGroup, RecipeGroup> RecipeGroups
        {
            get { return _recipeGroups ?? (_recipeGroups = new ObjectCollection<RecipeGroup, RecipeGroup>(this)); }
            set { _recipeGroups = value; }
        }

        public ObjectCollection<RecipeGroup, Recipe> Recipes
        {
            get { return _recipes ?? (_recipes = new ObjectCollection<RecipeGroup, Recipe>(this)); }
            set { _recipes = value; }
        }

        /// <summary>
        /// A sub-group of that name first, else a recipe.
        /// </summary>
        public override IBaseObject this[string name]
        {
            // When a sub-group and a recipe share a name, the indexer returns the sub-group.
            get { return (IBaseObject)RecipeGroups[name] ?? Recipes[name]; }
        }

        public override List<string> GetKeys()
        {
            // Keys list sub-group names first and then recipe names.
            return RecipeGroups.Keys.Concat(Recipes.Keys).ToList();
        }

        public override List<IBaseObject> GetValues()
        {
            return RecipeGroups.Cast<IBaseObject>().Concat(Recipes).ToList();
        }

        public override bool IsUniqueName(string name, IObjCollection parent)
        {
            // With a parent, the check is handed to that parent with no parent of its own. Without
            // one, it uses this group's indexer, so a name is taken if any sub-group or recipe
            // here uses it.
            return parent != null ? parent.IsUniqueName(name, null) : this[name] == null;
        }

        /// <summary>
        /// 本组及子组下的全部配方
        /// </summary>
        public IEnumerable<Recipe> AllRecipes()
        {
            // The walk is depth-first and lazy, so it reflects the tree as it stands when it is
            // enumerated.
            return Recipes.Concat(RecipeGroups.SelectMany(g => g.AllRecipes()));
        }
    }
}
