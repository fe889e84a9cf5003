using System;
using TelnoFen.MagicCraft.Data;
using TelnoFen.MagicCraft.Models;
using UnityEngine;

namespace TelnoFen.MagicCraft.Infrastructure
{
    /// <summary>
    /// The player's data as the game server sent it on joining: slots, loot, spawn point and the
    /// round's start time.
    /// </summary>
    public class PlayerDataSyncEventArgs : EventArgs
    {
        public SlotModel[] slots;
        public PlayerLootItem[] loot;
        public Vector3 spawnPosition;
        public Vector3 spawnRotation;
        public int startTime;

        public PlayerDataSyncEventArgs(SlotModel[] slots, PlayerLootItem[] loot, Vector3 spawnPosition, Vector3 spawnRotation, int startTime)
        {
            this.slots = slots;
            this.loot = loot;
            this.spawnPosition = spawnPosition;
            this.spawnRotation = spawnRotation;
            this.startTime = startTime;
        }
    }
}
