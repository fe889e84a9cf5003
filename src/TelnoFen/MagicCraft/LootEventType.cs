/*
 * Loot event kinds for moving, spawning and taking loot, numbered 0 to 2.
 */
using UnityEngine;
using Interlace.Amf;

namespace TelnoFen.MagicCraft
{
    public enum LootEventType
    {
        MoveLoot = 0,
        SpawnLoot = 1,
        TakeLoot = 2,
    }
}
