/*
 * Carries a loot event's type, loot item and position; the constructor sets only the type.
 */
using System;
using UnityEngine;

namespace TelnoFen.MagicCraft
{
    public class LootEventArgs : EventArgs
    {
        public LootItem loot;
        public Vector3 itemPosition;
        public LootEventType type;

        public LootEventArgs(LootEventType type)
        {
            this.type = type;
        }
    }
}
