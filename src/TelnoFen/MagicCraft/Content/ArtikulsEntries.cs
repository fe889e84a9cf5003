namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of the artikuls table (every item a player can hold), keyed by id. voxel_id names the
    /// block it places, model_id its 3D model, instrument_id its tool stats, building_id with
    /// type_id 2 the building it is; 0 means none. stack_size is how many fit in one slot.
    /// </summary>
    public class ArtikulsEntries : ContentItem
    {
        public int     id;
        public string  title;
        public int     type_id;
        public int     voxel_id;
        public int     model_id;
        public int     instrument_id;
        public int     building_id;
        public int     stack_size;

        public override void Deserialize()
        {
            base.Deserialize();
            id            = TryGetInt("id");
            this.intKey = id;
            title         = TryGetString("title");
            type_id       = TryGetInt("type_id");
            voxel_id      = TryGetInt("voxel_id");
            model_id      = TryGetInt("model_id");
            instrument_id = TryGetInt("instrument_id");
            building_id   = TryGetInt("building_id");
            stack_size    = TryGetInt("stack_size");
            base.Deserialize();
        }
    }
}
