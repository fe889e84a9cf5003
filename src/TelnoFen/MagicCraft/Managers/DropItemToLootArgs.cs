using System;
using UnityEngine;

namespace TelnoFen.MagicCraft.Managers
{
    /// <summary>
    /// Count of ArticulId leaving slot code FromRef (or the craft grid of building FromRef) as
    /// loot: in front of the player when IsDropFromPlayer, else at Position.
    /// </summary>
    public class DropItemToLootArgs : EventArgs
    {
        public ushort ArticulId;
        public int Count;
        public string FromRef;
        public Vector3 Position;
        public bool IsDropFromPlayer;
        public bool IsDropFromCraft;
    }
}
