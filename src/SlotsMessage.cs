/*
 * Names two slots and a count. The strings go first and the count last, and Deserialize must read
 * them in that same order.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SlotsMessage : MessageBase
{
    public string slotA;
    public string slotB;
    public int count;

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(slotA);
        writer.Write(slotB);
        writer.WritePackedUInt32((uint)count);
    }

    public override void Deserialize(NetworkReader reader)
    {
        slotA = reader.ReadString();
        slotB = reader.ReadString();
        count = (int)reader.ReadPackedUInt32();
    }
}
