/*
 * Carries a single user id, packed as an unsigned integer on the wire and cast back to int on
 * read.
 */
using UnityEngine.Networking;

public class PlayerAttackMessage : MessageBase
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
