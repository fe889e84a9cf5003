// Stand-in for the websocket-sharp client (namespace WebSocketSharp) over System.Net.WebSockets.ClientWebSocket; its events and state changes happen on the engine's main thread.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace WebSocketSharp
{
    public enum WebSocketState : ushort
    {
        Connecting,
        Open,
        Closing,
        Closed
    }

    /// <summary>
    /// Only RawData is carried here, unlike websocket-sharp's MessageEventArgs, which also has
    /// Data, IsText, IsBinary and IsPing.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        internal MessageEventArgs(byte[] rawData) { RawData = rawData; }

        /// <summary>The whole message, binary or text (UTF-8).</summary>
        public byte[] RawData { get; }
    }

    /// <summary>
    /// Only the message text reaches handlers in this stub, unlike websocket-sharp's
    /// ErrorEventArgs, which also exposes the Exception.
    /// </summary>
    public class ErrorEventArgs : EventArgs
    {
        internal ErrorEventArgs(string message) { Message = message; }

        public string Message { get; }
    }

    /// <summary>
    /// This stub's CloseEventArgs is empty, unlike websocket-sharp's, which carries the close Code,
    /// Reason and WasClean. Here a handler can tell a failed connection only by the OnError raised
    /// just before OnClose.
    /// </summary>
    public class CloseEventArgs : EventArgs { }

    public class WebSocket
    {
        static readonly ConcurrentQueue<Action> events_ = new ConcurrentQueue<Action>();

        static WebSocket()
        {
            Host.AfterUpdate += () =>
            {
                while (events_.TryDequeue(out var raise))
                    raise();
            };
            Host.Resetting += events_.Clear;
        }

        readonly Uri url_;
        readonly ClientWebSocket socket_ = new ClientWebSocket();
        readonly object sendLock_ = new object();
        Task sending_ = Task.CompletedTask;
        volatile WebSocketState state_ = WebSocketState.Connecting;
        bool started_;

        public WebSocket(string url, params string[] protocols)
        {
            url_ = new Uri(url);
            foreach (var protocol in protocols)
                socket_.Options.AddSubProtocol(protocol);
        }

        public event EventHandler OnOpen;
        public event EventHandler<MessageEventArgs> OnMessage;
        public event EventHandler<ErrorEventArgs> OnError;
        public event EventHandler<CloseEventArgs> OnClose;

        public WebSocketState ReadyState => state_;

        /// <summary>Connects in the background; OnOpen, or OnError and OnClose, follow on a later frame.</summary>
        public void ConnectAsync()
        {
            if (started_)
                return;
            started_ = true;
            Task.Run(Run);
        }

        /// <summary>Throws when the socket is not open or the send fails.</summary>
        public void Send(byte[] data)
        {
            if (state_ != WebSocketState.Open)
                throw new InvalidOperationException("The WebSocket connection is not open.");
            QueueSend(data).GetAwaiter().GetResult();
        }

        /// <summary>A failed send raises OnError; completed, if given, gets whether the data went out.</summary>
        public void SendAsync(byte[] data, Action<bool> completed)
        {
            QueueSend(data).ContinueWith(sent =>
            {
                if (sent.IsFaulted)
                    events_.Enqueue(() => OnError?.Invoke(this, new ErrorEventArgs(sent.Exception.GetBaseException().Message)));
                if (completed != null)
                    events_.Enqueue(() => completed(!sent.IsFaulted));
            });
        }

        /// <summary>Starts the closing handshake; OnClose follows once the server has answered.</summary>
        public void CloseAsync()
        {
            if (state_ == WebSocketState.Closing || state_ == WebSocketState.Closed)
                return;
            state_ = WebSocketState.Closing;
            Task.Run(async () =>
            {
                try
                {
                    await socket_.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
                catch (Exception)
                {
                    socket_.Abort();
                }
            });
        }

        Task QueueSend(byte[] data)
        {
            lock (sendLock_)
            {
                return sending_ = sending_.ContinueWith(_ => socket_.SendAsync(new ArraySegment<byte>(data),
                    WebSocketMessageType.Binary, true, CancellationToken.None)).Unwrap();
            }
        }

        async Task Run()
        {
            string error = null;
            try
            {
                await socket_.ConnectAsync(url_, CancellationToken.None);
                events_.Enqueue(() =>
                {
                    if (state_ == WebSocketState.Connecting)
                        state_ = WebSocketState.Open;
                    OnOpen?.Invoke(this, EventArgs.Empty);
                });
                var buffer = new byte[8192];
                var message = new MemoryStream();
                while (true)
                {
                    var result = await socket_.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        if (socket_.State == System.Net.WebSockets.WebSocketState.CloseReceived)
                            await socket_.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                        break;
                    }
                    message.Write(buffer, 0, result.Count);
                    if (result.EndOfMessage)
                    {
                        var data = message.ToArray();
                        message.SetLength(0);
                        events_.Enqueue(() => OnMessage?.Invoke(this, new MessageEventArgs(data)));
                    }
                }
            }
            catch (Exception ex)
            {
                if (state_ != WebSocketState.Closing)
                    error = ex.Message;
            }
            events_.Enqueue(() =>
            {
                state_ = WebSocketState.Closed;
                if (error != null)
                    OnError?.Invoke(this, new ErrorEventArgs(error));
                OnClose?.Invoke(this, new CloseEventArgs());
            });
        }
    }
}
