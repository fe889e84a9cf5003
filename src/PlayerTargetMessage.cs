/*
 * Carries a single user id with the same packed layout as PlayerAttackMessage, so a negative id
 * survives the uint round trip.
 */
using UnityEngine.Networking;

public class PlayerTargetMessage : MessageBase
{
    public int userId;

    public override void Serialize(NetworkWriter writer)
    {
        writer.WritePackedUInt32((uint)userId);
    }

    public override void Deserialize(NetworkReader reader)
    {
        userId = (int)reader.ReadPackedUInt32();
    }
}
