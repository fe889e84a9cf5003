// Stand-in for UNet's NetworkClient: connects over TCP on the loopback; handlers run on the main thread during frames.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    public class NetworkClient
    {
        private readonly Dictionary<short, NetworkMessageDelegate> handlers_ = new Dictionary<short, NetworkMessageDelegate>();
        private NetworkConnection pending_;

        /// <summary>Set once connected, when MsgType.Connect is dispatched; null after Disconnect.</summary>
        public NetworkConnection connection { get; private set; }

        public bool isConnected => connection != null && connection.isConnected;

        /// <summary>Connects in the background: MsgType.Connect, then messages; MsgType.Disconnect when refused or dropped.</summary>
        public void Connect(string serverIp, int serverPort)
        {
            Disconnect();
            var conn = new NetworkConnection { address = serverIp, connectionId = 1 };
            pending_ = conn;
            NetLoop.Open(serverIp, serverPort, tcp =>
            {
                conn.link = new Link(tcp);
                NetLoop.Post(() =>
                {
                    if (pending_ != conn) { conn.Disconnect(); return; }
                    pending_ = null;
                    connection = conn;
                    NetLoop.Dispatch(handlers_, MsgType.Connect, conn, NetLoop.Empty);
                });
                conn.link.Start((type, payload) => NetLoop.Post(() =>
                {
                    if (connection == conn) NetLoop.Dispatch(handlers_, type, conn, payload);
                }), local => NetLoop.Post(() =>
                {
                    if (connection == conn && !local) NetLoop.Dispatch(handlers_, MsgType.Disconnect, conn, NetLoop.Empty);
                }));
            }, () => NetLoop.Post(() =>
            {
                if (pending_ != conn) return;
                pending_ = null;
                NetLoop.Dispatch(handlers_, MsgType.Disconnect, conn, NetLoop.Empty);
            }));
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers_[msgType] = handler;

        public void UnregisterHandler(short msgType) => handlers_.Remove(msgType);

        /// <summary>
        /// With no connection this returns false silently, whereas UNet's NetworkClient also logs
        /// an error.
        /// </summary>
        public bool Send(short msgType, MessageBase msg) => connection != null && connection.Send(msgType, msg);

        public void Disconnect()
        {
            pending_ = null;
            connection?.Disconnect();
            connection = null;
        }
    }
}
