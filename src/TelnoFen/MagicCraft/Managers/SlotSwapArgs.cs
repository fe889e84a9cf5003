using System;

namespace TelnoFen.MagicCraft.Managers
{
    /// <summary>
    /// The contents of slot codes SlotFrom and SlotTo exchanged.
    /// </summary>
    public class SlotSwapArgs : EventArgs
    {
        public string SlotFrom;
        public string SlotTo;
    }
}
