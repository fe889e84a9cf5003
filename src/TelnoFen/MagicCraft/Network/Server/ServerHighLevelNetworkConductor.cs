/*
 * Runs the inherited NetworkManager as a server and logs TEST_MESSAGE payloads from clients.
 * CreateServer starts the server before registering the handler, and StopServer undoes both, so
 * Init must already have created CurrentNetworkManager.
 */
using UnityEngine.Networking;

namespace TelnoFen.MagicCraft.Network.Server
{
    public class ServerHighLevelNetworkConductor : HighLevelNetworkConductor
    {
        public ServerHighLevelNetworkConductor()
        {
        }

        public void CreateServer()
        {
            CurrentNetworkManager.StartServer();

            NetworkServer.RegisterHandler(ClientToServerMessageId.TEST_MESSAGE, HandleTestMessage);
        }

        public void StopServer()
        {
            CurrentNetworkManager.StopServer();

            NetworkServer.UnregisterHandler(ClientToServerMessageId.TEST_MESSAGE);
        }

        private void HandleTestMessage(NetworkMessage netMsg)
        {
            TestMessage message = netMsg.ReadMessage<TestMessage>();

            Log.Info("Test Message " + message.message);
        }
    }
}
