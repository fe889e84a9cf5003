namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of the recipes table, keyed by id: cnt of artikul_id come out of it, group_id names its
    /// recipe group, sort_val orders it inside the group, visible_at_once 1 lists it in the recipe
    /// library. Its ingredients are the recipe_items rows and its workplaces the recipe_buildings
    /// rows with this recipe_id.
    /// </summary>
    public class RecipesEntries : ContentItem
    {
        public int     id;
        public int     artikul_id;
        public int     cnt;
        public int     group_id;
        public float   sort_val;
        public int     visible_at_once;

        public override void Deserialize()
        {
            base.Deserialize();
            id              = TryGetInt("id");
            this.intKey = id;
            artikul_id      = TryGetInt("artikul_id");
            cnt             = TryGetInt("cnt");
            group_id        = TryGetInt("group_id");
            sort_val        = TryGetFloat("sort_val");
            visible_at_once = TryGetInt("visible_at_once");
            base.Deserialize();
        }
    }
}
