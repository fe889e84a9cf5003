namespace TelnoFen.MagicCraft.Content
{
    /// <summary>
    /// Row of the islands table (private islands), keyed by id. The map and the optional
    /// prerendered mesh are files under content/islands on the deploy hosting; the changeable area
    /// is the x and z range a player may change.
    /// </summary>
    public class IslandsEntries : ContentItem
    {
        public int     id;
        public string  title;
        public string  client_map_file;
        public string  prerendered_mesh;
        public int     changeable_area_x1;
        public int     changeable_area_x2;
        public int     changeable_area_z1;
        public int     changeable_area_z2;

        public string GetFullClientMapPath()
        {
            return "content/islands/" + client_map_file;
        }

        public string GetFullPrerenderedMeshPath()
        {
            return "content/islands/" + prerendered_mesh;
        }

        public override void Deserialize()
        {
            base.Deserialize();
            id                 = TryGetInt("id");
            this.intKey = id;
            title              = TryGetString("title");
            client_map_file    = TryGetString("client_map_file");
            prerendered_mesh   = TryGetString("prerendered_mesh");
            changeable_area_x1 = TryGetInt("changeable_area_x1");
            changeable_area_x2 = TryGetInt("changeable_area_x2");
            changeable_area_z1 = TryGetInt("changeable_area_z1");
            changeable_area_z2 = TryGetInt("changeable_area_z2");
            base.Deserialize();
        }
    }
}
