using System;

namespace TelnoFen.MagicCraft.Managers
{
    /// <summary>
    /// Count items of Artikul moved from slot code SlotFrom to slot code SlotTo.
    /// </summary>
    public class SlotMoveArgs : EventArgs
    {
        public string SlotFrom;
        public string SlotTo;
        public ushort Artikul;
        public int Count;
    }
}
