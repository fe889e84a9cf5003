/*
 * Wraps an array of InitialMessage entries, one per actor. The client turns each entry into an
 * ActorData when the actor count changes.
 */
using UnityEngine.Networking;

namespace TelnoFen.MagicCraft.Network
{
    public class ActorsCountMessage : MessageBase
    {
        public InitialMessage[] initial;

        public override void Serialize(NetworkWriter writer)
        {
            Unity.GeneratedNetworkCode._WriteArrayInitialMessage_None(writer, initial);
        }

        public override void Deserialize(NetworkReader reader)
        {
            initial = Unity.GeneratedNetworkCode._ReadArrayInitialMessage_None(reader);
        }
    }
}
