// Stand-in for UNet's NetworkManager: starts the NetworkServer / a NetworkClient and raises the On* callbacks.
using UnityEngine.Networking.Match;

namespace UnityEngine.Networking
{
    public class NetworkManager : MonoBehaviour
    {
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public NetworkClient client;

        /// <summary>Listens on networkPort; connects and drops then raise OnServerConnect / OnServerDisconnect.</summary>
        public virtual bool StartServer()
        {
            if (!NetworkServer.Listen(networkPort))
                return false;
            NetworkServer.RegisterHandler(MsgType.Connect, m => OnServerConnect(m.conn));
            NetworkServer.RegisterHandler(MsgType.Disconnect, m => OnServerDisconnect(m.conn));
            OnStartServer();
            return true;
        }

        public virtual void StopServer()
        {
            if (!NetworkServer.active)
                return;
            OnStopServer();
            NetworkServer.Shutdown();
        }

        /// <summary>OnStartClient first; once connected OnClientConnect, and OnClientDisconnect when the link drops or is refused.</summary>
        public NetworkClient StartClient()
        {
            if (client != null)
                client.Disconnect();
            client = new NetworkClient();
            client.RegisterHandler(MsgType.Connect, m => OnClientConnect(m.conn));
            client.RegisterHandler(MsgType.Disconnect, m => OnClientDisconnect(m.conn));
            OnStartClient(client);
            client.Connect(networkAddress, networkPort);
            return client;
        }

        public void StopClient()
        {
            OnStopClient();
            if (client != null)
                client.Disconnect();
            client = null;
        }

        /// <summary>
        /// Every On* callback here has an empty body. In UNet the defaults do work: OnClientConnect
        /// readies the client and can add a player, OnClientDisconnect stops the client,
        /// OnServerReady marks the connection ready, OnServerAddPlayer spawns the player prefab and
        /// OnServerDisconnect destroys that connection's players.
        /// </summary>
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }
        public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
        public virtual void OnClientNotReady(NetworkConnection conn) { }
        public virtual void OnClientSceneChanged(NetworkConnection conn) { }
        public virtual void OnMatchCreate(CreateMatchResponse matchInfo) { }
        public virtual void OnMatchList(ListMatchResponse matchList) { }
        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId) { }
        public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader) { }
        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { }
        public virtual void OnServerError(NetworkConnection conn, int errorCode) { }
        public virtual void OnServerReady(NetworkConnection conn) { }
        public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player) { }
        public virtual void OnServerSceneChanged(string sceneName) { }
        public virtual void OnStartClient(NetworkClient client) { }
        public virtual void OnStartHost() { }
        public virtual void OnStartServer() { }
        public virtual void OnStopClient() { }
        public virtual void OnStopHost() { }
        public virtual void OnStopServer() { }
    }

    /// <summary>UNet's player object slot on a connection (named in OnServerRemovePlayer only).</summary>
    public class PlayerController
    {
    }
}
