/*
 * Pairs a user id with a hand value. The client forwards both on ACTOR_LOOK_CHANGED, and
 * RequestInitialData embeds one that holds the local hand artikul.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerLooksMessage : MessageBase
{
    public int userId;
    public ushort hand;

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32((uint)userId);
        writer.WritePackedUInt32((uint)hand);
    }

    public override void Deserialize(NetworkReader reader)
    {
        userId = (int)reader.ReadPackedUInt32();
        hand = (ushort)reader.ReadPackedUInt32();
    }
}
