namespace TelnoFen.MagicCraft.Models
{
    /// <summary>
    /// A building placed on the island: its reference (the block's position id), its building id in
    /// ContentMap.Buildings and the block's global coordinates.
    /// </summary>
    public class BuildingModel
    {
        public string BuildingRef;
        public int BuildingId;
        public int X;
        public int Y;
        public int Z;

        public BuildingModel(string buildingRef, int buildingId, int x, int y, int z)
        {
            BuildingRef = buildingRef;
            BuildingId = buildingId;
            X = x;
            Y = y;
            Z = z;
        }
    }
}
