using TelnoFen.MagicCraft.Infrastructure;
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;

/// <summary>
/// Carries the connection that raised a client connect or disconnect callback.
/// </summary>
public class NetworkManagerEventArgs : EventArgs
{
    public NetworkManagerEventArgs(NetworkConnection connection)
    {
        ClientConnection = connection;
    }

    public NetworkConnection ClientConnection { get; private set; }
}

/// <summary>
/// None of these overrides call the base method, so NetworkManager's built-in handling for each
/// callback does not run. Only the log line and the two events remain.
/// </summary>
public class MagicCraftNetworkManager : NetworkManager
{
    public event EventHandler<NetworkManagerEventArgs> ClientConnected;
    public event EventHandler<NetworkManagerEventArgs> ClientDisconnected;

    #region Client

    /// <summary>
    /// Listeners are optional. The null check lets a disconnect happen with no subscriber.
    /// </summary>
    public override void OnClientDisconnect(NetworkConnection connection)
    {
        Log.Info("MagicCraftNetworkManager: OnClientDisconnect");

        if (ClientDisconnected != null)
            ClientDisconnected(this, new NetworkManagerEventArgs(connection));
    }

    /// <summary>
    /// UNetClientServerLogic's Connected flow depends on this event to register its handlers.
    /// </summary>
    public override void OnClientConnect(NetworkConnection connection)
    {
        Log.Info("MagicCraftNetworkManager: OnClientConnect");

        if (ClientConnected != null)
            ClientConnected(this, new NetworkManagerEventArgs(connection));
    }

    // Called on the client when a network error occurs for the client
    public override void OnClientError(NetworkConnection conn, int errorCode)
    {
        Log.Info("MagicCraftNetworkManager: OnClientError {0}", errorCode);
    }

    // Called on the client when the server tells it that it is no longer ready.
    public override void OnClientNotReady(NetworkConnection conn)
    {
        Log.Info("MagicCraftNetworkManager: OnClientNotReady");
    }

    // Called on the client when a networked scene has finished loading.
    public override void OnClientSceneChanged(NetworkConnection conn)
    {
        Log.Info("MagicCraftNetworkManager: OnClientSceneChanged");
    }

    // Called when a match has been created.
    public override void OnMatchCreate(CreateMatchResponse matchInfo)
    {
        Log.Info("MagicCraftNetworkManager: OnMatchCreate");
    }

    public override void OnMatchList(ListMatchResponse matchList)
    {
        Log.Info("MagicCraftNetworkManager: OnMatchList");
    }

    #endregion Client

    #region Server

    // Called on the server when a client adds a new player with ClientScene.AddPlayer.
    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
    {
        Log.Info("MagicCraftNetworkManager: OnServerAddPlayer");
    }

    // Called on the server when a client adds a new player with ClientScene.AddPlayer.
    public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId, NetworkReader extraMessageReader)
    {
        Log.Info("MagicCraftNetworkManager: OnServerAddPlayer");
    }

    // Called on the server when a new client connects.
    public override void OnServerConnect(NetworkConnection conn)
    {
        Log.Info("MagicCraftNetworkManager: OnServerConnect");
    }

    // Called on the server when a client disconnects.
    public override void OnServerDisconnect(NetworkConnection conn)
    {
        Log.Info("MagicCraftNetworkManager: OnServerDisconnect");
    }

    // Called on the server when a network error occurs for a client connection.
    public override void OnServerError(NetworkConnection conn, int errorCode)
    {
        Log.Info("MagicCraftNetworkManager: OnServerError {0}", errorCode);
    }

    // Called on the server when a client is ready.
    public override void OnServerReady(NetworkConnection conn)
    {
        Log.Info("MagicCraftNetworkManager: OnServerReady");
    }

    // Called on the server when a client removes a player.
    public override void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
    {
        Log.Info("MagicCraftNetworkManager: OnServerRemovePlayer");
    }

    // Called on the server when a scene is completed loaded, when the scene load was initiated by the server.
    public override void OnServerSceneChanged(string sceneName)
    {
        Log.Info("MagicCraftNetworkManager: OnServerSceneChanged {0}", sceneName);
    }

    #endregion Server

    #region Start & Stop callbacks

    public override void OnStartClient(NetworkClient client)
    {
        Log.Info("MagicCraftNetworkManager: OnStartClient");
    }

    // This is invoked when a host is started.
    public override void OnStartHost()
    {
        Log.Info("MagicCraftNetworkManager: OnStartHost");
    }

    // This is invoked when a server is started - including when a host is started.
    public override void OnStartServer()
    {
        Log.Info("MagicCraftNetworkManager: OnStartServer");
    }

    // This hook is invoked when a client is stopped.
    public override void OnStopClient()
    {
        Log.Info("MagicCraftNetworkManager: OnStopClient");
    }

    // This is called when a host is stopped.
    public override void OnStopHost()
    {
        Log.Info("MagicCraftNetworkManager: OnStopHost");
    }

    // This hook is called when a server is stopped - including when a host is stopped.
    public override void OnStopServer()
    {
        Log.Info("MagicCraftNetworkManager: OnStopServer");
    }

    #endregion Start & Stop callbacks
}
