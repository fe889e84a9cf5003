using System.Collections.Generic;

namespace TelnoFen.MagicCraft.Models
{
    /// <summary>
    /// A recipe joined from the recipes, recipe_items, recipe_buildings and recipe_groups tables:
    /// resultCount of artikulResultId from the items laid out in the grid. An empty recipeBuildings
    /// list means the recipe needs no building.
    /// </summary>
    public class RecipeModel
    {
        public int id;
        public int artikulResultId;
        public int resultCount;
        public bool visibleAtOnce;
        public float groupSortValue;
        public float sortValue;
        public List<int> recipeBuildings = new List<int>();
        public List<RecipeItemModel> recipeItems = new List<RecipeItemModel>();
    }
}
