// Stand-in for UNet's NetworkServer: listens on a loopback TCP port; handlers run on the main thread during frames.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        private static readonly Dictionary<short, NetworkMessageDelegate> handlers_ = new Dictionary<short, NetworkMessageDelegate>();
        private static readonly Dictionary<int, NetworkConnection> connections_ = new Dictionary<int, NetworkConnection>();
        private static TcpListener listener_;
        private static int generation_, lastConnectionId_;

        public static bool active => listener_ != null;

        /// <summary>The port listened on (the one the system picked when Listen was given 0).</summary>
        public static int listenPort { get; private set; }

        /// <summary>Each accepted socket dispatches MsgType.Connect, its messages, and MsgType.Disconnect when the client drops.</summary>
        public static bool Listen(int serverPort)
        {
            listener_?.Stop();
            listener_ = null;
            // Binds only the loopback address, unlike UNet's NetworkServer.Listen, which accepts
            // on all interfaces, so clients on other machines cannot connect.
            var listener = new TcpListener(IPAddress.Loopback, serverPort);
            try { listener.Start(); }
            catch (SocketException) { return false; }
            listener_ = listener;
            listenPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            int generation = ++generation_;
            NetLoop.Accept(listener, tcp =>
            {
                var conn = new NetworkConnection { link = new Link(tcp), address = ((IPEndPoint)tcp.Client.RemoteEndPoint).Address.ToString() };
                NetLoop.Post(() =>
                {
                    if (generation != generation_) { conn.Disconnect(); return; }
                    conn.connectionId = ++lastConnectionId_;
                    connections_[conn.connectionId] = conn;
                    NetLoop.Dispatch(handlers_, MsgType.Connect, conn, NetLoop.Empty);
                });
                conn.link.Start((type, payload) => NetLoop.Post(() =>
                {
                    if (generation == generation_) NetLoop.Dispatch(handlers_, type, conn, payload);
                }), local => NetLoop.Post(() =>
                {
                    if (generation == generation_ && connections_.Remove(conn.connectionId) && !local)
                        NetLoop.Dispatch(handlers_, MsgType.Disconnect, conn, NetLoop.Empty);
                }));
            });
            return true;
        }

        public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) => handlers_[msgType] = handler;

        public static void UnregisterHandler(short msgType) => handlers_.Remove(msgType);

        /// <summary>Stops listening, drops every connection and forgets the handlers.</summary>
        public static void Shutdown()
        {
            listener_?.Stop();
            listener_ = null;
            generation_++;
            foreach (NetworkConnection conn in connections_.Values) conn.Disconnect();
            connections_.Clear();
            handlers_.Clear();
        }
    }
}
