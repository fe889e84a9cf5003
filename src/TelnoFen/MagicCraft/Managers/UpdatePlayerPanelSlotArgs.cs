/*
 * Event arguments that carry a single SlotModel, set once by the constructor.
 */
using System;
using TelnoFen.MagicCraft.Models;

namespace TelnoFen.MagicCraft.Managers
{
    public class UpdatePlayerPanelSlotArgs : EventArgs
    {
        public SlotModel Slot;

        public UpdatePlayerPanelSlotArgs(SlotModel slot)
        {
            Slot = slot;
        }
    }
}
