namespace TelnoFen.MagicCraft.Models
{
    /// <summary>
    /// One ingredient of a recipe: artikulCount of artikulId in the grid cell at column x, row y.
    /// </summary>
    public class RecipeItemModel
    {
        public int x;
        public int y;
        public int artikulId;
        public int artikulCount;
    }
}
