using TelnoFen.MagicCraft.Content;

namespace TelnoFen.MagicCraft.Logic
{
    /// <summary>
    /// What a destroyed block leaves behind: the artikul placing that block, 0 when none does.
    /// </summary>
    public static class LootLogic
    {
        public static ushort GetLootArtikul(ushort voxelValue)
        {
            foreach (var artikul in ContentMap.Artikuls.Values)
            {
                if (artikul.voxel_id != 0 && artikul.voxel_id == voxelValue)
                {
                    return (ushort)artikul.id;
                }
            }
            return 0;
        }
    }
}
