// Stand-in for the game's chat server: a websocket of AMF3 frames at <backend>/chat.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Interlace.Amf;
using TelnoFen;

namespace BackendStandIn
{
    /// <summary>A chat channel and every message posted in it (AMF rows as the game reads them).</summary>
    public class ChatChannel
    {
        public string Id;
        public string Name;
        public readonly List<AmfObject> Messages = new List<AmfObject>();
    }

    /// <summary>A connected chat socket; one send at a time.</summary>
    public class ChatListener
    {
        public WebSocket Socket;
        public readonly SemaphoreSlim Sending = new SemaphoreSlim(1);
    }

    /// <summary>The chat's part of the state: the channels, the listeners and the abuse reports.</summary>
    public partial class ServerState
    {
        public readonly List<ChatChannel> ChatChannels = new List<ChatChannel>
        {
            new ChatChannel { Id = "general", Name = "General" },
            new ChatChannel { Id = "trade", Name = "Trade" },
        };
        public readonly List<ChatListener> ChatListeners = new List<ChatListener>();
        /// <summary>"reporter>author: text" of every abuse report.</summary>
        public readonly List<string> AbuseReports = new List<string>();
    }

    /// <summary>
    /// The chat websocket (server_enter's chat_url). Every frame is an AMF3 object {sid, pers_id,
    /// seq, cmd, ...} of the session's character, else the socket is closed. get_history: a
    /// channel_list of every channel with its messages; new_message {channel_id, lang, type,
    /// text}: the message, from the character, goes to every listener as a channel_list of that
    /// one message; abuse {channel_id, author_id, text}: kept in State.AbuseReports; leave_chat
    /// closes the socket.
    /// </summary>
    public static class Chat
    {
        [Startup]
        static void Start(Backend backend)
        {
            backend.State.ChatUrl = backend.Url + "chat";
        }

        [Route("chat")]
        static async Task Serve(Backend backend, HttpListenerContext context, string path)
        {
            if (!context.Request.IsWebSocketRequest)
            {
                Backend.Respond(context, 400, System.Text.Encoding.UTF8.GetBytes("websocket only"), "text/plain");
                return;
            }
            ServerState state = backend.State;
            var listener = new ChatListener { Socket = (await context.AcceptWebSocketAsync(null).ConfigureAwait(false)).WebSocket };
            lock (state)
                state.ChatListeners.Add(listener);
            try
            {
                byte[] frame;
                while ((frame = await Receive(listener.Socket).ConfigureAwait(false)) != null)
                {
                    if (!Handle(state, listener, AmfHelper.ReadObject(frame)))
                        break;
                }
                await listener.Socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception e) when (e is WebSocketException || e is IOException || e is AmfException)
            {
            }
            finally
            {
                lock (state)
                    state.ChatListeners.Remove(listener);
                listener.Socket.Dispose();
            }
        }

        /// <summary>False ends the connection.</summary>
        static bool Handle(ServerState state, ChatListener listener, AmfObject request)
        {
            AmfHelper.TryGet(request, "cmd", out string command);
            AmfHelper.TryGet(request, "sid", out string sid);
            AmfHelper.TryGet(request, "pers_id", out string persId);
            AmfObject reply = null;
            List<ChatListener> everyone = null;
            lock (state)
            {
                state.Note("CHAT " + command);
                if (!state.Sessions.TryGetValue(sid ?? string.Empty, out Session session) || session.character == null || session.character.persId != persId)
                    return false;
                AmfHelper.TryGet(request, "channel_id", out string channelId);
                ChatChannel channel = state.ChatChannels.FirstOrDefault(c => c.Id == channelId);
                AmfHelper.TryGet(request, "text", out string text);
                switch (command)
                {
                    case "get_history":
                        reply = ChannelList(state.ChatChannels.Select(c => (c, c.Messages)));
                        break;
                    case "new_message":
                        if (channel == null || string.IsNullOrEmpty(text))
                            break;
                        AmfHelper.TryGet(request, "lang", out string lang);
                        AmfHelper.TryGet(request, "type", out int type);
                        var message = Inventory.Row(("pers_id", persId), ("pers_name", session.character.name), ("pers_type", 1), ("lang", lang),
                            ("type", type), ("text", text), ("ts", (double)ServerState.Now));
                        channel.Messages.Add(message);
                        reply = ChannelList(new[] { (channel, new List<AmfObject> { message }) });
                        everyone = state.ChatListeners.ToList();
                        break;
                    case "abuse":
                        AmfHelper.TryGet(request, "author_id", out string authorId);
                        state.AbuseReports.Add(persId + ">" + authorId + ": " + text);
                        break;
                    case "leave_chat":
                        return false;
                }
            }
            foreach (ChatListener to in everyone ?? new List<ChatListener> { listener })
                if (reply != null)
                    Send(to, AmfHelper.Write(reply));
            return true;
        }

        static AmfObject ChannelList(IEnumerable<(ChatChannel channel, List<AmfObject> messages)> channels)
        {
            var list = Inventory.Rows(channels.Select(c => Inventory.Row(("id", c.channel.Id), ("name", c.channel.Name), ("type", 0), ("messages", Inventory.Rows(c.messages)))));
            return Inventory.Row(("channel_list", list));
        }

        static void Send(ChatListener listener, byte[] frame)
        {
            listener.Sending.Wait();
            try
            {
                listener.Socket.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
            }
            catch (Exception)
            {
            }
            finally
            {
                listener.Sending.Release();
            }
        }

        /// <summary>One whole message, or null when the other side closed.</summary>
        static async Task<byte[]> Receive(WebSocket socket)
        {
            var buffer = new byte[8192];
            var message = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None).ConfigureAwait(false);
                if (result.MessageType == WebSocketMessageType.Close)
                    return null;
                message.Write(buffer, 0, result.Count);
            }
            while (!result.EndOfMessage);
            return message.ToArray();
        }
    }
}
