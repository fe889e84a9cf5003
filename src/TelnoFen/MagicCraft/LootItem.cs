using TelnoFen.VoxelEngine;
using UnityEngine;

namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// Loot lying on the island: count of articulId at position, under id Id. idFrom is the slot
    /// code (or the building of the craft grid) it was dropped from, sourceVoxelGlobalKey the block
    /// it came out of. GameObject is its view while it lies in the world.
    /// </summary>
    public class LootItem
    {
        public int Id;
        public ushort articulId;
        public int count = 1;
        public Vector3 position;
        public string idFrom;
        public VoxelKey? sourceVoxelGlobalKey;
        public bool spawnFromCraft;
        public bool spawnForUnet;
        public GameObject GameObject;

        internal float pickupTime;
        internal bool falling;

        public LootItem(ushort articulId, Vector3 position, int id)
        {
            this.articulId = articulId;
            this.position = position;
            Id = id;
        }
    }
}
