// Stand-in for UNet's MessageBase, NetworkMessage, NetworkMessageDelegate and the built-in MsgType ids.
namespace UnityEngine.Networking
{
    public abstract class MessageBase
    {
        public virtual void Serialize(NetworkWriter writer)
        {
        }

        public virtual void Deserialize(NetworkReader reader)
        {
        }
    }

    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    /// <summary>A received message: its type, the connection it came on and a reader at its payload.</summary>
    public class NetworkMessage
    {
        public short msgType;
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new()
        {
            return reader.ReadMessage<TMsg>();
        }
    }

    /// <summary>Built-in ids: a connection opened or closed is handed to handlers as these message types.</summary>
    public class MsgType
    {
        public const short Connect = 32;
        public const short Disconnect = 33;
    }
}
