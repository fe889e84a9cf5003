using System;

namespace TelnoFen.MagicCraft.Managers
{
    /// <summary>
    /// Count items of Artikul put into the craft grid of BuildingRef (null: the backpack grid)
    /// from slot code Slot, or taken out of it into Slot.
    /// </summary>
    public class CraftSlotAddRemoveArgs : EventArgs
    {
        public string Slot;
        public ushort Artikul;
        public int Count;
        public string BuildingRef;
    }
}
