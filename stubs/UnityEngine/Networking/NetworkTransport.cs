// Stand-in for UNet's low-level NetworkTransport (LLAPI): hosts and byte messages over TCP on the loopback, polled with ReceiveFromHost.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    public enum NetworkEventType { DataEvent, ConnectEvent, DisconnectEvent, Nothing }

    public enum QosType { Unreliable }

    /// <summary>
    /// AddChannel ignores the QosType: every channel rides the connection's one TCP stream, so even
    /// Unreliable channels deliver every message in order, unlike UNet's UDP channels.
    /// </summary>
    public class ConnectionConfig
    {
        private byte channels_;

        /// <summary>Returns the new channel's id: 0, 1, 2... in the order added.</summary>
        public byte AddChannel(QosType value) => channels_++;
    }

    public class HostTopology
    {
        internal readonly int maxConnections;

        public HostTopology(ConnectionConfig defaultConfig, int maxDefaultConnections)
        {
            maxConnections = maxDefaultConnections;
        }
    }

    /// <summary>error is UNet's NetworkError code: 0 ok, 1 wrong host, 2 wrong connection, 6 timeout, 7 message too long.</summary>
    public sealed class NetworkTransport
    {
        private struct Event { public NetworkEventType type; public int connectionId, channelId; public byte[] data; public byte error; }

        private sealed class Peer
        {
            public int maxConnections, lastConnectionId;
            public readonly ConcurrentDictionary<int, Link> links = new ConcurrentDictionary<int, Link>();
            public readonly ConcurrentQueue<Event> events = new ConcurrentQueue<Event>();

            public void Add(NetworkEventType type, int id, int channel = 0, byte[] data = null, byte error = 0) =>
                events.Enqueue(new Event { type = type, connectionId = id, channelId = channel, data = data, error = error });

            public void Open(int id, TcpClient tcp)
            {
                var link = new Link(tcp);
                links[id] = link;
                Add(NetworkEventType.ConnectEvent, id);
                link.Start((channel, data) => Add(NetworkEventType.DataEvent, id, channel, data), local =>
                {
                    links.TryRemove(id, out _);
                    if (!local) Add(NetworkEventType.DisconnectEvent, id);
                });
            }
        }

        private static readonly Dictionary<int, Peer> hosts_ = new Dictionary<int, Peer>();

        /// <summary>
        /// An empty body: nothing is set up, and the other methods here work whether or not it was
        /// called, unlike UNet, where Init initializes the transport layer.
        /// </summary>
        public static void Init()
        {
        }

        /// <summary>A host given a port listens on it (loopback); with port 0 it only connects out. -1 when the port is taken.</summary>
        public static int AddHost(HostTopology topology, int port = 0, string ip = null)
        {
            var host = new Peer { maxConnections = topology.maxConnections };
            // With port 0 this host does not listen at all, while UNet binds a port the system
            // picks and can still accept; the ip argument is ignored here.
            if (port > 0)
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                try { listener.Start(); }
                catch (SocketException) { return -1; }
                NetLoop.Accept(listener, tcp =>
                {
                    if (host.links.Count >= host.maxConnections) tcp.Close();
                    else host.Open(Interlocked.Increment(ref host.lastConnectionId), tcp);
                });
            }
            hosts_[hosts_.Count] = host;
            return hosts_.Count - 1;
        }

        /// <summary>Returns the connection id at once; a ConnectEvent follows, or a DisconnectEvent with error 6.</summary>
        public static int Connect(int hostId, string address, int port, int exeptionConnectionId, out byte error)
        {
            error = 1;
            if (!hosts_.TryGetValue(hostId, out Peer host)) return 0;
            int id = Interlocked.Increment(ref host.lastConnectionId);
            NetLoop.Open(address, port, tcp => host.Open(id, tcp), () => host.Add(NetworkEventType.DisconnectEvent, id, error: 6));
            error = 0;
            return id;
        }

        private static Link Find(int hostId, int connectionId, out byte error)
        {
            Link link = null;
            error = !hosts_.TryGetValue(hostId, out Peer host) ? (byte)1 : !host.links.TryGetValue(connectionId, out link) ? (byte)2 : (byte)0;
            return link;
        }

        public static bool Send(int hostId, int connectionId, int channelId, byte[] buffer, int size, out byte error)
        {
            Link link = Find(hostId, connectionId, out error);
            // channelId is not checked against the ConnectionConfig, so an unknown channel is
            // still sent, where UNet reports error 3 for a wrong channel.
            if (link != null && !link.Send((short)channelId, buffer, size)) error = 2;
            return error == 0;
        }

        public static bool Disconnect(int hostId, int connectionId, out byte error)
        {
            Link link = Find(hostId, connectionId, out error);
            link?.Close();
            return link != null;
        }

        /// <summary>Takes the host's next event (Nothing when none waits); a message's bytes are copied into buffer.</summary>
        public static NetworkEventType ReceiveFromHost(int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
        {
            connectionId = channelId = receivedSize = 0;
            error = 1;
            if (!hosts_.TryGetValue(hostId, out Peer host)) return NetworkEventType.Nothing;
            error = 0;
            if (!host.events.TryDequeue(out Event e)) return NetworkEventType.Nothing;
            connectionId = e.connectionId;
            channelId = e.channelId;
            error = e.error;
            if (e.data != null && e.data.Length > bufferSize) error = 7;
            else if (e.data != null)
            {
                Buffer.BlockCopy(e.data, 0, buffer, 0, e.data.Length);
                receivedSize = e.data.Length;
            }
            return e.type;
        }
    }
}
