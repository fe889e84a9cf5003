using System;

namespace TelnoFen.MagicCraft.Managers
{
    /// <summary>
    /// Recipe RecipeId crafted CraftCount times in the grid of BuildingRef (null: the backpack
    /// grid), giving Count of ArticulId into slot code SlotId.
    /// </summary>
    public class CraftGetResultArgs : EventArgs
    {
        public int RecipeId;
        public string BuildingRef;
        public ushort ArticulId;
        public int Count;
        public int CraftCount;
        public string SlotId;
    }
}
