using System;
using UnityEngine;

namespace TelnoFen.MagicCraft.Infrastructure
{
    /// <summary>
    /// Loot of artikulId that the game server spawned at position.
    /// </summary>
    public class SpawnLootEventArgs : EventArgs
    {
        public ushort artikulId;
        public Vector3 position;
    }
}
