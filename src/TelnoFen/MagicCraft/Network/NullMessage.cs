/*
 * Defines no fields and keeps MessageBase's own Serialize and Deserialize.
 */
using UnityEngine.Networking;

namespace TelnoFen.MagicCraft.Network
{
    public class NullMessage : MessageBase
    {
        public NullMessage()
        {

        }
    }
}
