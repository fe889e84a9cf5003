/*
 * Keeps a websocket chat connection to the url handed over by SessionManager.ReadServerEnter and
 * exchanges AMF-encoded dictionaries over it. OnDataLoaded builds the ChatView and hooks
 * UpdateConnection to the view's update, which carries out reconnects that a one-shot timer marks
 * as due. Outgoing requests start from GetMessageBase, which stamps them with the session id,
 * character id, sequence number and command. Incoming data is merged into Channels by id, and the
 * current channel is then pushed to the view. Init must run before OnDataLoaded, and OnDataLoaded
 * before Connect, because Connect and Reconnect use the timer that OnDataLoaded creates.
 */
using System;
using System.Collections.Generic;
using Interlace.Amf;
using TelnoFen.MagicCraft;
using WebSocketSharp;
using UnityEngine;
using WebSocketState = WebSocketSharp.WebSocketState;
using TelnoFen.MagicCraft.Content;

namespace TelnoFen.MagicCraft.Network.Chat
{
    /// <summary>
    /// Command strings sent under the "cmd" key; the builders below use leave_chat, get_history,
    /// new_message and abuse.
    /// </summary>
    internal class ChatServerCommands
    {
        public const string LEAVE_CHAT = "leave_chat";
        public const string GET_HISTORY = "get_history";
        public const string NEW_MESSAGE = "new_message";
        public const string CLOSE_CONNECTION = "close";
        public const string ABUSE = "abuse";
        public const string REGISTER_PLAYER = "register_player";
        public const string REMOVE_PLAYER = "remove_player";
        public const string ADD_IN_CHANNEL = "add_in_channel";
        public const string REMOVE_FROM_CHANNEL = "remove_from_channel";
        public const string BAN_PLAYER = "ban_player";
        public const string UNBAN_PLAYER = "unban_player";
        public const string CREATE_CHANNEL = "create_channel";
        public const string REMOVE_CHANNEL = "remove_channel";
    }

    /// <summary>
    /// Key names of the AMF dictionaries. GetMessageBase writes "sid", "pers_id", "seq" and "cmd"
    /// as literals matching SID, PERS_ID, SEQ and CMD, and TS and TIMESTAMP both name "ts".
    /// </summary>
    internal class ChatServerKeys
    {
        public const string CMD = "cmd";
        public const string SID = "sid";
        public const string SEQ = "seq";
        public const string PERS_ID = "pers_id";
        public const string PERS_NAME = "pers_name";
        public const string PERS_TYPE = "pers_type";
        public const string MESSAGES = "messages";
        public const string CHANNEL_LIST = "channel_list";
        public const string CHANNEL_ID = "channel_id";
        public const string LANG = "lang";
        public const string TEXT = "text";
        public const string ID = "id";
        public const string NAME = "name";
        public const string TYPE = "type";
        public const string AUTHOR_ID = "author_id";
        public const string TS = "ts";
        public const string TIMESTAMP = "ts";
    }

    public class ChatManager : Singleton
    {
        private SessionManager sessionManager_;
        private WebSocketService webSocketService_;

        public ChatView chatView;

        /// <summary>
        /// Static, so it is shared by every instance. Connect checks it, so setting it to false
        /// blocks new connections but leaves an open socket untouched.
        /// </summary>
        public static bool Enabled = true;

        public bool Ready
        {
            get;
            private set;
        }

        Dictionary<string, Channel> Channels;
        string currentChannel_ = "general";
        /// <summary>
        /// Pre-incremented in GetMessageBase, so the first request carries seq 1.
        /// </summary>
        int seq;
        string ChatURL;
        WebSocket webSocket;
        /// <summary>
        /// Set by Disconnect and cleared by Connect. While it is true, a closed socket is not
        /// reconnected and socket errors are neither shown nor retried.
        /// </summary>
        bool leaving;
        System.Timers.Timer ReconnectTimer;
        /// <summary>
        /// Written on the timer's thread-pool thread and read on the main thread, hence volatile.
        /// </summary>
        volatile bool reconnectDue_;
        /// <summary>
        /// Given in seconds and multiplied by 1000 for the timer's milliseconds; for example, 5
        /// becomes 5000 ms.
        /// </summary>
        public float ReconnectDelay = 5f;

        public ChatManager()
        {
        }

        public override void Init()
        {
            SingletonManager.Get(out sessionManager_);

            // Hands the session to Message through a static field, so every message shares this
            // one session manager.
            Message.sessionManager = sessionManager_;
            Channels = new Dictionary<string, Channel>();
        }

        public override void OnDataLoaded()
        {
            // Kept for the session: its view outlives every later state.
            if (chatView != null) return;
            chatView = new ChatView();
            chatView.sendMessage += SendMessage;
            chatView.switchChannel += SwitchChannel;
            chatView.BeginUpdate();
            // This hook is the only caller of UpdateConnection, so without it a due reconnect
            // would be marked but never run.
            chatView.charHierarchy.personalUpdate += UpdateConnection;
            var settings = Content.ContentMap.ClientSettings;
            if (settings != null)
            {
                ReconnectDelay = settings.ChatReconnectDelay;
            }
            ReconnectTimer = new System.Timers.Timer(ReconnectDelay * 1000);
            // Elapsed fires on a thread-pool thread, so it only marks the reconnect, which the next
            // view update runs on the Unity main thread.
            ReconnectTimer.Elapsed += (System.Object o, System.Timers.ElapsedEventArgs e) => reconnectDue_ = true;
            // AutoReset false makes the timer fire once per Start. Enabled followed by Stop leaves
            // it created but idle until Reconnect starts it.
            ReconnectTimer.AutoReset = false;
            ReconnectTimer.Enabled = true;
            ReconnectTimer.Stop();
        }

        /// <summary>
        /// Runs on each view update: a reconnect that came due connects; a closed socket, unless the
        /// chat was left, triggers a delayed reconnect.
        /// </summary>
        void UpdateConnection()
        {
            if (reconnectDue_)
            {
                Connect();
            }
            if (webSocket != null && !leaving)
            {
                // A socket that closes on its own is caught here by polling, since socketOnClose
                // does nothing. Reconnect then nulls webSocket, so the check does not fire again
                // on the next update.
                if (webSocket.ReadyState == WebSocketSharp.WebSocketState.Closed)
                {
                    Reconnect();
                }
            }
        }

        public void SetChatURL(string chatURL)
        {
            ChatURL = chatURL;
        }

        /// <summary>
        /// Does nothing without a chat url or while Enabled is false; Ready turns true before the
        /// socket actually opens. The socket before is closed first.
        /// </summary>
        public bool Connect()
        {
            // A pending scheduled reconnect is cancelled and its flag cleared, so a manual connect
            // is not followed by a second one.
            ReconnectTimer.Stop();
            reconnectDue_ = false;
            Close();
            leaving = false;
            if (!string.IsNullOrEmpty(ChatURL) && Enabled)
            {
                try
                {
                    var chatURL = ChatURL.Replace("http", "ws");
                    webSocket = new WebSocket(chatURL);
                    webSocket.OnOpen += socketOnOpen;
                    webSocket.OnMessage += socketOnMessage;
                    webSocket.OnError += socketOnError;
                    webSocket.OnClose += socketOnClose;
                    webSocket.ConnectAsync();

                    // Set as soon as ConnectAsync is started, so Ready does not mean that Send
                    // will deliver; Send still drops data until the state is Open.
                    Ready = true;

                    return true;
                }
                catch (System.Exception ex)
                {
                    Log.Warning("Chat.Connect.Exception: " + ex.Message + "\n" + ex.StackTrace);
                    // A failure to start schedules another attempt after ReconnectDelay, and the
                    // method returns false.
                    Reconnect();
                }
            }
            return false;
        }

        /// <summary>
        /// Only sends leave_chat and keeps the socket. The leaving flag stops the later close or
        /// error from triggering a reconnect.
        /// </summary>
        public void Disconnect()
        {
            leaving = true;
            Send(LeaveChat());
        }

        /// <summary>
        /// The handlers are detached after CloseAsync, so events from the old socket no longer
        /// reach this manager once a new one is created.
        /// </summary>
        public void Close()
        {
            if (webSocket != null)
            {
                webSocket.CloseAsync();
                webSocket.OnOpen -= socketOnOpen;
                webSocket.OnMessage -= socketOnMessage;
                webSocket.OnError -= socketOnError;
                webSocket.OnClose -= socketOnClose;
            }
            webSocket = null;
            Ready = false;
        }

        void Reconnect()
        {
            Close();
            // The delay is read again from the client settings on each retry, so changed settings
            // apply to the next attempt.
            var settings = Content.ContentMap.ClientSettings;
            if (settings != null)
            {
                ReconnectDelay = settings.ChatReconnectDelay;
            }
            ReconnectTimer.Interval = ReconnectDelay * 1000;
            ReconnectTimer.Start();
        }

        void socketOnOpen(object sender, EventArgs args)
        {
            // The history request is the first message on every new connection; its reply comes
            // back through socketOnMessage into RecieveChatData.
            Send(GetHistory());
            chatView.ShowChatButton();
        }

        void socketOnMessage(object sender, MessageEventArgs args)
        {
            RecieveChatData(AmfHelper.ReadObject(args.RawData));
        }

        void socketOnError(object sender, ErrorEventArgs args)
        {
            if (!leaving)
            {
                var msg = "Network error: " + args.Message;
                // The error text is added to the general channel as a System message before the
                // retry is scheduled.
                SystemMessage(msg);
                Reconnect();
            }
        }

        void socketOnClose(object sender, CloseEventArgs args)
        {
        }

        public Channel GetFirstChannel()
        {
            return GetChannel("general");
        }

        /// <summary>
        /// Creates and registers a channel on a miss, so it never returns null. A new channel keeps
        /// the name "NoName" until ReadAMF fills it.
        /// </summary>
        public Channel GetChannel(string id)
        {
            Channel ret;
            if (Channels.TryGetValue(id, out ret) == false)
            {
                ret = new Channel();
                ret.id = id;
                Channels.Add(id, ret);
            }
            return ret;
        }

        /// <summary>
        /// Always posts to "general" with persType 2 and hands that channel's list to the view,
        /// even when another channel is current.
        /// </summary>
        public void SystemMessage(string text)
        {
            var channel = GetFirstChannel();
            var message = new Message();
            message.persName = "System";
            message.persType = 2;
            message.text = text;
            channel.AddMessage(message);
            UpdateChat(channel);
        }

        public void UpdateChat(Channel channel)
        {
            channel.SortList();
            // The view receives the channel's own List object, so messages added to that channel
            // later appear in the same list.
            chatView.messages = channel.Messages;
        }


        /// <summary>
        /// Posts to the channel shown, with the Russian language tag.
        /// </summary>
        public void SendMessage(string message)
        {
            var channel = GetChannel(currentChannel_);
            Send(NewMessage(channel.id, "ru", 0, message));
        }

        /// <summary>
        /// Shows the next channel the chat knows, in the order they came, after the last the first.
        /// </summary>
        public void SwitchChannel()
        {
            // Makes sure "general" exists, so ids is never empty and the modulo never divides by
            // zero. Example: with ids [general, trade] and current general, (0+1)%2 = 1 gives
            // trade, and the next call gives (1+1)%2 = 0, general. An unknown current id gives
            // IndexOf -1, which yields index 0.
            GetFirstChannel();
            var ids = new List<string>(Channels.Keys);
            currentChannel_ = ids[(ids.IndexOf(currentChannel_) + 1) % ids.Count];
            var channel = GetChannel(currentChannel_);
            chatView.charHierarchy.ChannelLabel.text = channel.name;
            UpdateChat(channel);
        }

        /// <summary>
        /// seq rises by one for each message built, whether or not it is sent; requires a character
        /// to be entered first. The sid is the session's own, as every request sends it, remembered
        /// or not.
        /// </summary>
        public StringDic GetMessageBase(string command = null)
        {
            var dict = new StringDic();
            dict["sid"] = sessionManager_.Data["sid"];
            dict["pers_id"] = sessionManager_.character.characterId;
            dict["seq"] = (++seq).ToString();
            if (!string.IsNullOrEmpty(command))
                dict["cmd"] = command;
            return dict;
        }

        /// <summary>
        /// Chat is connected only when the entered character has a name; characters created with
        /// an empty name are not. The messages go out with this session, the one just entered.
        /// </summary>
        internal static void TryConnect()
        {
            if (SingletonManager.TryGet<ChatManager>(out var manager)
                && !string.IsNullOrEmpty(SingletonManager.Get<SessionManager>().character.name))
            {
                // The session singleton is fetched again just before connecting, so the requests
                // carry the session of the character that was just entered.
                SingletonManager.Get(out manager.sessionManager_);
                manager.Connect();
            }
        }

        public StringDic LeaveChat()
        {
            return GetMessageBase(ChatServerCommands.LEAVE_CHAT);
        }
        public StringDic GetHistory()
        {
            return GetMessageBase(ChatServerCommands.GET_HISTORY);
        }
        public StringDic NewMessage(string channel, string lang, int type, string text)
        {
            var dict = GetMessageBase(ChatServerCommands.NEW_MESSAGE);
            dict[ChatServerKeys.CHANNEL_ID] = channel;
            dict[ChatServerKeys.LANG] = lang;
            dict[ChatServerKeys.TYPE] = type;
            dict[ChatServerKeys.TEXT] = text;
            
            return dict;
        }
        public StringDic Abuse(string channel, string authorId, string text)
        {
            var dict = GetMessageBase(ChatServerCommands.ABUSE);
            dict[ChatServerKeys.CHANNEL_ID] = channel;
            dict[ChatServerKeys.AUTHOR_ID] = authorId;
            dict[ChatServerKeys.TEXT] = text;
            return dict;
        }

        public void Send(StringDic data)
        {
            // The sequence number has already been consumed when the data is dropped here, so gaps
            // in seq are possible.
            var amfObj = AmfHelper.CreateAmfObject(data);
            if (webSocket == null)
                return;
            // Data sent while the socket is connecting or closing is dropped silently, without a
            // system message.
            if (webSocket.ReadyState != WebSocketState.Open)
                return; // Disconnected
            try
            {
                webSocket.Send(AmfHelper.Write(amfObj));
            }
            catch (Exception ex)
            {
                SystemMessage("Chat.Network exception: No Connection! " + ex.ToString());
            }
        }
        /// <summary>
        /// Channels are merged by id; messages are appended without removing duplicates, and the
        /// view shows the channel chosen (general at first).
        /// </summary>
        public void RecieveChatData(AmfObject amfObj)
        {
            // Counts the messages appended across all channels in this packet and passes the total
            // to the view's deferred increment.
            int newMsg = 0;
            if (AmfHelper.TryGet(amfObj, ChatServerKeys.CHANNEL_LIST, out AmfArray channels))
            {
                foreach (AmfObject channel in channels.DenseElements)
                {
                    if (AmfHelper.TryGet(channel, ChatServerKeys.ID, out string id))
                    {
                        var publicChannel = GetChannel(id);
                        // Overwrites the id, name and type of an existing channel, which merges
                        // updates by id.
                        publicChannel.ReadAMF(channel);
                        if (AmfHelper.TryGet(channel, ChatServerKeys.MESSAGES, out AmfArray messages))
                        {
                            foreach (AmfObject message in messages.DenseElements)
                            {
                                var msg = new Message();
                                msg.ReadAMF(message);
                                publicChannel.Messages.Add(msg);
                                newMsg++;
                            }
                        }
                        publicChannel.SortList();
                    }
                }
            }
            // Also runs when the packet has no channel_list; newMsg is then 0, and the current
            // channel is simply shown again.
            chatView.DeferredIncrement(newMsg);
            var defaultChannel = GetChannel(currentChannel_);
            UpdateChat(defaultChannel);
        }
    }
}
