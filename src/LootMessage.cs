/*
 * Describes loot by artikul, world position, loot id, count and slot name. The client's SPAWN_LOOT
 * handler passes on only artikul and position.
 */
using TelnoFen.MagicCraft.Infrastructure;
using UnityEngine;
using UnityEngine.Networking;

public class LootMessage : MessageBase
{
    public ushort artikul;
    public Vector3 position;
    public int lootId;
    public int count;
    public string slotName;

    public override void Serialize(NetworkWriter writer)
    {
        // artikul is widened for the packed write and narrowed again on read, so every ushort
        // value round-trips exactly.
        writer.WritePackedUInt32((uint)artikul);
        writer.Write(position);
        writer.WritePackedUInt32((uint)lootId);
        writer.WritePackedUInt32((uint)count);
        writer.Write(slotName);
    }

    public override void Deserialize(NetworkReader reader)
    {
        artikul = (ushort)reader.ReadPackedUInt32();
        position = reader.ReadVector3();
        lootId = (int)reader.ReadPackedUInt32();
        count = (int)reader.ReadPackedUInt32();
        slotName = reader.ReadString();
    }
}
