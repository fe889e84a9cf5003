namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of the voxels table (block kinds), keyed by id, the value stored in a map cell.
    /// transparency 1 marks a see-through block; light_color, when set, makes it a light source;
    /// durability 0 means unbreakable; bit 3 of logic_flags lets the block be turned in hand.
    /// </summary>
    public class VoxelsEntries : ContentItem
    {
        public int     id;
        public string  title;
        public int     model_id;
        public int     sound_group_id;
        public int     transparency;
        public string  light_color;
        public int     durability;
        public int     durability_type_id;
        public int     logic_flags;

        public override void Deserialize()
        {
            base.Deserialize();
            id                 = TryGetInt("id");
            this.intKey = id;
            title              = TryGetString("title");
            model_id           = TryGetInt("model_id");
            sound_group_id     = TryGetInt("sound_group_id");
            transparency       = TryGetInt("transparency");
            light_color        = TryGetString("light_color");
            durability         = TryGetInt("durability");
            durability_type_id = TryGetInt("durability_type_id");
            logic_flags        = TryGetInt("logic_flags");
            base.Deserialize();
        }
    }
}
