// Stand-in for UNet's NetworkConnection: one TCP socket on the loopback carrying [u16 length][i16 type][payload] frames.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Each connection here carries every message over one TCP socket, so all messages share one
    /// ordered, reliable stream. UNet instead sends over its own UDP-based transport with
    /// separately configured channels.
    /// </summary>
    public class NetworkConnection
    {
        public int connectionId;
        public string address;
        internal Link link;

        public bool isConnected => link != null && !link.Closed;

        public virtual bool Send(short msgType, MessageBase msg)
        {
            var writer = new NetworkWriter();
            msg.Serialize(writer);
            byte[] payload = writer.ToArray();
            return link != null && link.Send(msgType, payload, payload.Length);
        }

        /// <summary>Closes the socket: the other side sees a drop, this side raises no disconnect.</summary>
        public void Disconnect() => link?.Close();
    }

    /// <summary>A framed TCP socket; frames are read on a background thread.</summary>
    internal sealed class Link
    {
        private readonly TcpClient tcp_;
        private readonly NetworkStream stream_;
        private volatile bool closed_;

        internal Link(TcpClient tcp)
        {
            tcp.NoDelay = true;
            tcp_ = tcp;
            stream_ = tcp.GetStream();
        }

        internal bool Closed => closed_;

        /// <summary>Calls onFrame(type, payload) per frame, then onClosed(closedByThisSide) once, on the reading thread.</summary>
        internal void Start(Action<short, byte[]> onFrame, Action<bool> onClosed) => NetLoop.Run(() =>
        {
            var header = new byte[4];
            try
            {
                while (true)
                {
                    stream_.ReadExactly(header, 0, 4);
                    var payload = new byte[BinaryPrimitives.ReadUInt16LittleEndian(header)];
                    stream_.ReadExactly(payload, 0, payload.Length);
                    onFrame(BinaryPrimitives.ReadInt16LittleEndian(header.AsSpan(2)), payload);
                }
            }
            catch (Exception) { }
            bool local = closed_;
            Close();
            onClosed(local);
        });

        internal bool Send(short type, byte[] payload, int size)
        {
            if (size > ushort.MaxValue) throw new ArgumentException("message too long: " + size + " bytes");
            var frame = new byte[4 + size];
            BinaryPrimitives.WriteUInt16LittleEndian(frame, (ushort)size);
            BinaryPrimitives.WriteInt16LittleEndian(frame.AsSpan(2), type);
            Buffer.BlockCopy(payload, 0, frame, 4, size);
            try
            {
                lock (this) stream_.Write(frame, 0, frame.Length);
                return !closed_;
            }
            catch (Exception) { return false; }
        }

        internal void Close()
        {
            closed_ = true;
            tcp_.Close();
        }
    }

    /// <summary>Hands what the socket threads received to the main thread, during Host frames.</summary>
    internal static class NetLoop
    {
        private static readonly ConcurrentQueue<Action> queue_ = new ConcurrentQueue<Action>();
        internal static readonly byte[] Empty = new byte[0];

        internal static void Post(Action action) => queue_.Enqueue(action);

        internal static void Pump()
        {
            while (queue_.TryDequeue(out Action action)) action();
        }

        internal static void Dispatch(Dictionary<short, NetworkMessageDelegate> handlers, short type, NetworkConnection conn, byte[] payload)
        {
            if (handlers.TryGetValue(type, out NetworkMessageDelegate handler))
                handler(new NetworkMessage { msgType = type, conn = conn, reader = new NetworkReader(payload) });
        }

        internal static void Run(ThreadStart body) => new Thread(body) { IsBackground = true }.Start();

        /// <summary>Connects a socket in the background: then onOpen(tcp), or onFail() when refused.</summary>
        internal static void Open(string address, int port, Action<TcpClient> onOpen, Action onFail) => Run(() =>
        {
            var tcp = new TcpClient(AddressFamily.InterNetwork);
            try { tcp.Connect(address, port); }
            catch (Exception) { tcp.Dispose(); onFail(); return; }
            onOpen(tcp);
        });

        /// <summary>Accepts sockets on a background thread until the listener stops.</summary>
        internal static void Accept(TcpListener listener, Action<TcpClient> onAccept) => Run(() =>
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                onAccept(tcp);
            }
        });
    }
}
