/*
 * Wraps one WebSocketSharp connection: Opent creates the socket, attaches handlers and connects
 * asynchronously, while Send and Close also run asynchronously.
 */
using TelnoFen;
using System;
using WebSocketSharp;

public class WebSocketService : Singleton
{
    private WebSocket socket;
    private bool isConnected_ = false;
    private bool isClosing_ = false;

    public WebSocketService()
    {
    }

    /// <summary>
    /// True only between OnOpen and OnClose, and false as soon as Close is called.
    /// </summary>
    public bool isConnected { get { return isConnected_ && !isClosing_; } }
    public string ChatServerURL { get; private set; }

    #region Дружба со WebSocketManager

    public void UpdateWebSockets()
    {
    }

    #endregion Дружба со WebSocketManager

    public void Opent(string URL)
    {
        ChatServerURL = URL;
        socket = new WebSocket(URL);
        socket.OnOpen += OnOpen;
        socket.OnError += OnError;
        socket.OnMessage += OnMessage;
        socket.OnClose += OnClose;
        socket.ConnectAsync();
    }

    public void Send(byte[] message)
    {
        socket.SendAsync(message, null);
    }

    public void Close()
    {
        isClosing_ = true;
        socket.CloseAsync();
    }

    private void OnOpen(object sender, EventArgs args)
    {
        isConnected_ = true;
    }

    /// <summary>
    /// Detaches all four handlers from this socket and resets both flags, so a later Opent starts
    /// with both flags false and its own socket.
    /// </summary>
    private void OnClose(object sender, CloseEventArgs args)
    {
        socket.OnOpen -= OnOpen;
        socket.OnError -= OnError;
        socket.OnMessage -= OnMessage;
        socket.OnClose -= OnClose;
        isConnected_ = false;
        isClosing_ = false;
    }

    private void OnMessage(object sender, MessageEventArgs args)
    {
    }

    private void OnError(object sender, ErrorEventArgs args)
    {
    }
}
