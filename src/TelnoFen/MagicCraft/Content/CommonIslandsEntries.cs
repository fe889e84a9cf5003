namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of the common_islands table (shared PvP islands), keyed by id. The map and the optional
    /// prerendered mesh are files under content/common_islands on the deploy hosting. ttl is a
    /// round's lifetime; flags bit 0 allows digging, bit 1 building, bit 2 instant teleport.
    /// </summary>
    public class CommonIslandsEntries : ContentItem
    {
        public int     id;
        public string  title;
        public string  description;
        public string  loading_description;
        public string  map_file;
        public string  prerendered_mesh;
        public int     ttl;
        public int     flags;

        public string GetFullMapPath()
        {
            return "content/common_islands/" + map_file;
        }

        public string GetFullPrerenderedMeshPath()
        {
            return "content/common_islands/" + prerendered_mesh;
        }

        public override void Deserialize()
        {
            base.Deserialize();
            id                  = TryGetInt("id");
            this.intKey = id;
            title               = TryGetString("title");
            description         = TryGetString("description");
            loading_description = TryGetString("loading_description");
            map_file            = TryGetString("map_file");
            prerendered_mesh    = TryGetString("prerendered_mesh");
            ttl                 = TryGetInt("ttl");
            flags               = TryGetInt("flags");
            base.Deserialize();
        }
    }
}
