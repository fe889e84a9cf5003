/*
 * Uses UNET's low-level NetworkTransport to exchange raw strings. Init starts the transport; after
 * that, CreateServer opens a host with one unreliable channel, or ConnectToServer connects through
 * a given host and channel. Both hook Update, which polls the stored host every frame into a
 * shared buffer and logs each event with its text. Send and DisconnectFromServer use the host,
 * connection and channel ids that those calls stored.
 */
using TelnoFen.Infrastructure;
using UnityEngine;
using UnityEngine.Networking;

namespace TelnoFen.MagicCraft.Network
{
    public class TransportLayerNetworkConductor : NetworkConductor
    {
        private const int bufferLength = 1024;

        /// <summary>
        /// Shared by every poll and overwritten on each receive, so each payload is copied out
        /// before it is decoded.
        /// </summary>
        private readonly byte[] buffer = new byte[bufferLength];
        private int hostId_;
        private int connectionId_;
        private int channelId_;

        public TransportLayerNetworkConductor()
        {
        }

        public override void Init()
        {
            NetworkTransport.Init();
        }

        // Server
        public void CreateServer()
        {
            SingletonManager.Get<UnityEvent>().Subscribe(UnityEventType.Update, Update);
            ConnectionConfig config = GetConfig();
            // AddChannel returns the new channel's index, which is kept in channelId_ for Send.
            channelId_ = config.AddChannel(QosType.Unreliable);

            HostTopology topology = new HostTopology(config, DataStorage.maxConnections);
            // Accepts up to DataStorage.maxConnections connections, and the returned host id is
            // the one Update polls.
            hostId_ = NetworkTransport.AddHost(topology, DataStorage.unetPort, DataStorage.unetUrl);

            Log.Info("Host created at {0}, Channel: {1}", hostId_, channelId_);
        }

        // Client
        public void ConnectToServer(int hostId, int channelId)
        {
            SingletonManager.Get<UnityEvent>().Subscribe(UnityEventType.Update, Update);
            hostId_ = hostId;
            channelId_ = channelId;

            byte error;
            // hostId must name a host already open on the transport. The returned connection id is
            // used by Send and DisconnectFromServer, and the error is only logged.
            connectionId_ = NetworkTransport.Connect(hostId, DataStorage.unetUrl, DataStorage.unetPort, channelId, out error);

            Log.Info("Client connected to {0} at {1}", hostId, connectionId_);
            Log.Info("Error is {0}", error);
        }

        public void Send(string message)
        {
            byte error;
            byte[] bytes = GetBytes(message);
            NetworkTransport.Send(hostId_, connectionId_, channelId_, bytes, bytes.Length, out error);
            Log.Info("Error is {0}", error);
        }

        public void DisconnectFromServer()
        {
            byte error;
            NetworkTransport.Disconnect(hostId_, connectionId_, out error);
            Log.Info("Error is {0}", error);
        }

        private void Update()
        {
            int connectionId;
            int channelId;
            int receivedSize;
            byte error;
            // At most one event is taken per frame; when none is pending, the result is Nothing.
            NetworkEventType networkEvent = NetworkTransport.ReceiveFromHost(hostId_, out connectionId, out channelId, buffer, bufferLength, out receivedSize, out error);

            switch (networkEvent)
            {
                case NetworkEventType.Nothing:
                    break;
                default:
                    {
                        // Only this event's receivedSize bytes are decoded, so bytes left in the
                        // buffer by an earlier, longer message are ignored.
                        byte[] receiveData = new byte[receivedSize];
                        System.Array.Copy(buffer, 0, receiveData, 0, receivedSize);
                        string result = GetString(receiveData);
                        Log.Info("NetworkEventType {0}: {1}", networkEvent, result);
                        break;
                    }
            }

            Log.Info("Error is {0}", error);
        }

        private static byte[] GetBytes(string str)
        {
            // Each char becomes two bytes in machine byte order; for example, "hi" becomes 4
            // bytes, so a 1024-byte receive holds at most 512 characters.
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        private static string GetString(byte[] bytes)
        {
            // Reverses GetBytes: each pair of bytes becomes one char.
            char[] chars = new char[bytes.Length / sizeof(char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }
    }
}
