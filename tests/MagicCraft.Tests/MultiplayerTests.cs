/*
 * Drives the whole game client against an in-process Backend and checks both sides. Each test
 * launches the game with command-line arguments aimed at the backend's UNet port, pumps frames
 * until a game state or condition is reached, and asserts on client singletons and on the
 * backend's ServerState. A second player is played from the test by a plain NetworkClient (the
 * Other class) that sends the game's client-to-server messages and records selected server
 * messages. Hero creates backend data under a lock, Launch boots the game, and Join waits until
 * the client is synced and controllable. Dispose disconnects those clients, clears the singletons
 * and the command line, and stops the backend, so global state from one test does not carry into
 * the next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BackendStandIn;
using TelnoFen;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.MagicCraft.Data;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.MagicCraft.Logic;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.MagicCraft.Models;
using TelnoFen.MagicCraft.Network;
using TelnoFen.MagicCraft.Network.Chat;
using TelnoFen.MagicCraft.Network.Client;
using TelnoFen.MagicCraft.Sound;
using TelnoFen.Utils;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using static TestFrames;
using ServerSingleton = TelnoFen.MagicCraft.Network.Server.Server;

/// <summary>
/// Players together: the game restored into a session whose character joined a PvP copy, on the
/// backend stand-in's UNet game server, with a second player speaking the game's messages from the
/// test; chat on its websocket; the game in UnityServer mode; the low-level transport.
/// </summary>
public class MultiplayerTests : IDisposable
{
    /// <summary>
    /// Started for each test instance, since xUnit builds a new instance for every test, and
    /// stopped in Dispose; tests read the actual UNet port back through Server.UnetPort.
    /// </summary>
    readonly Backend backend_ = Backend.Start(0, Backend.DefaultDataFolder);
    /// <summary>
    /// A unique temp folder for each test, passed to TestFrames.Launch and Host.Boot as the run
    /// folder, so runs never share files.
    /// </summary>
    readonly string run_ = Path.Combine(Path.GetTempPath(), "multiplayer-tests", Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Every NetworkClient a test creates is added here before it connects, so Dispose can
    /// disconnect it even when an assertion fails first.
    /// </summary>
    readonly List<NetworkClient> others_ = new List<NetworkClient>();

    public void Dispose()
    {
        foreach (NetworkClient other in others_)
            other.Disconnect();
        // Clears the game's singletons so the next launch builds new managers instead of finding
        // this test's ones.
        SingletonManager.Dispose();
        // Launch sets this global, so resetting it keeps a later test without options from
        // inheriting options such as -gamestate or -port.
        CommandLineArgumentsConductor.commandLine = new string[0];
        backend_.Stop();
    }

    /// <summary>
    /// The backend's shared state; tests lock on this object whenever they create or change backend
    /// data.
    /// </summary>
    ServerState Server => backend_.State;

    /// <summary>A user with a session and a named character on realm 1.</summary>
    (User user, Session session, Character character) Hero(string name, bool inPvp = true)
    {
        lock (Server)
        {
            User user = Server.AddUser(name.ToLower() + "@mail.com", "secret1", false);
            Session session = Server.OpenSession(user);
            Character character = Server.AddCharacter(user, Server.Realms[0], name);
            // Binds the session to realm 1 and the new character, matching the realm "1" and
            // persId that Launch saves for the game.
            session.realm = Server.Realms[0];
            session.character = character;
            // Only with inPvp does the inventory carry the shared fork id; a hero without it
            // starts on the private island, as the Limbo test shows.
            if (inPvp)
                Server.InventoryOf(character).PvpFork = Fork().forkId;
            return (user, session, character);
        }
    }

    PVPInstanceModel Fork()
    {
        // Lazily creates a single PvP instance (island 1, fork "1-1", ending 900 after
        // ServerState.Now), so every hero in one test shares the same fork.
        if (Server.PvpInstances.Count == 0)
            Server.PvpInstances.Add(new PVPInstanceModel { islandId = 1, forkId = "1-1", endTime = ServerState.Now + 900 });
        return Server.PvpInstances[0];
    }

    void Launch((User user, Session session, Character character) hero, params string[] options)
    {
        // Points the game at the backend's UNet server on loopback; extra options such as
        // -gamestate are appended after these defaults.
        CommandLineArgumentsConductor.commandLine = new[] { "game", "-url", "127.0.0.1", "-port", Server.UnetPort.ToString() }.Concat(options).ToArray();
        // With a default tuple (no user) nothing is saved and the game starts without a session;
        // otherwise the saved data carries the session id, realm "1" and the character's persId.
        TestFrames.Launch(backend_, run_, hero.user != null ? Saved(hero.user, hero.session.sid, "1", hero.character.persId) : null);
        // In the data folder of the booted run, before the Executer starts at the next frame.
        Directory.CreateDirectory(Path.Combine(Application.dataPath, "sounds"));
        // Writes small 16-byte .ogg files named after the sounds the Sounds test expects:
        // dig_stone for the hit sound and ambient_* for the music.
        foreach (string sound in new[] { "dig_soil", "dig_stone", "ambient_1", "ambient_2" })
            File.WriteAllBytes(Path.Combine(Application.dataPath, "sounds", sound + ".ogg"), new byte[16]);
    }

    static PlayerManager Players => SingletonManager.Get<PlayerManager>();

    /// <summary>
    /// A direct cast, so it throws if the registered Server singleton is of another type.
    /// </summary>
    static UNetClientServer Unet => (UNetClientServer)SingletonManager.Get<ServerSingleton>();

    (User user, Session session, Character character) Join() => Join(Hero("Hero"));

    /// <summary>The hero's game restored, on the common island, in sync and walking.</summary>
    (User user, Session session, Character character) Join((User user, Session session, Character character) hero)
    {
        Launch(hero);
        Reach(GameStateType.CommonIsland);
        // Reaching CommonIsland is not enough: the client must also be synced with the UNet
        // server, have its controller enabled and its window manager built, with a longer limit of
        // 60000.
        Assert.True(Pump(() => Unet.Synced && Players.PlayerController.Enabled && SingletonManager.Get<VoxelSandbox>().PlayerWindowsManager != null, 60000), "not in sync");
        return hero;
    }

    /// <summary>
    /// Looks a player up on the backend by user id; the result is null while that player is not yet
    /// connected.
    /// </summary>
    UnetPlayer OnServer(int userId)
    {
        lock (Server)
            return Server.UnetPlayers.Values.FirstOrDefault(p => p.UserId == userId);
    }

    /// <summary>Another player: a UNet client sending the game's messages, recording what arrives.</summary>
    class Other
    {
        public NetworkClient Client = new NetworkClient();
        /// <summary>
        /// Set from the entering user; Move stamps it into every status message it sends.
        /// </summary>
        public int UserId;
        /// <summary>
        /// Filled by the handlers registered in Enter as messages arrive; tests poll these lists
        /// with Pump.
        /// </summary>
        public readonly List<PlayerLooksMessage> Looks = new List<PlayerLooksMessage>();
        public readonly List<AttackSucceedMessage> Hits = new List<AttackSucceedMessage>();
        public readonly List<ActorStatusMessage> Statuses = new List<ActorStatusMessage>();

        /// <summary>
        /// Sends one PLAYER_ACTION_UPDATE with identity rotation; the game's view of this player
        /// then follows the new position.
        /// </summary>
        public void Move(Vector3 position) => Client.Send(ClientToServerMessageId.PLAYER_ACTION_UPDATE, new ActorStatusMessage { userId = UserId, position = position, rotation = Quaternion.identity });
    }

    Other Enter((User user, Session session, Character character) who)
    {
        var other = new Other { UserId = who.user.userId };
        // Tracked before connecting, so Dispose disconnects it even if entering fails.
        others_.Add(other.Client);
        bool started = false;
        // Handlers are registered before Connect, so nothing sent early is missed; on connect the
        // player asks for initial data with its user id and session id.
        other.Client.RegisterHandler(MsgType.Connect, m => other.Client.Send(ClientToServerMessageId.REQUEST_INITIAL_DATA,
            new InitialMessage { player = new PlayerInfo { userId = who.user.userId, sid = who.session.sid }, playerLooksMessage = new PlayerLooksMessage() }));
        // Only the arrival of SEND_INITIAL_DATA matters here; its content is not read.
        other.Client.RegisterHandler(ServerToClientMessageId.SEND_INITIAL_DATA, m => started = true);
        other.Client.RegisterHandler(ServerToClientMessageId.ACTOR_LOOK_CHANGED, m => other.Looks.Add(m.ReadMessage<PlayerLooksMessage>()));
        other.Client.RegisterHandler(ServerToClientMessageId.ATTACK_SUCCEED, m => other.Hits.Add(m.ReadMessage<AttackSucceedMessage>()));
        // Each scene status batch is flattened into Statuses, giving one entry per actor status.
        other.Client.RegisterHandler(ServerToClientMessageId.SCENE_STATUS_CHANGED, m => other.Statuses.AddRange(m.ReadMessage<LocationStatusMessage>().actorsStatus));
        other.Client.Connect("127.0.0.1", Server.UnetPort);
        // Handlers run only while frames are pumped, so Enter waits on Pump rather than on the
        // client.
        Assert.True(Pump(() => started), "the other player did not enter");
        return other;
    }

    static void ClickAtCenter()
    {
        // Presses and releases the left button at the screen centre, with two frames after each
        // edge so the game sees the press and the release on separate frames.
        Host.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
        Host.SetMouseButton(0, true);
        Frames(2);
        Host.SetMouseButton(0, false);
        Frames(2);
    }

    [Fact]
    public void CommonIsland_JoinedFromPvpCheck_InitialDataPlacesAndFills_StatusSentEveryTick()
    {
        var hero = Join();

        SlotManager slots = SingletonManager.Get<SlotManager>();
        // Item 4 with 16 in p0 and the spawn at (32,66,32) come from the initial data the game
        // received, since Hero sets none of them.
        Assert.Equal((ushort)4, SlotLogic.GetSlotByCode(slots.slots, "p0").artikul);
        Assert.Equal(16, SlotLogic.GetSlotByCode(slots.slots, "p0").count);
        Assert.Equal(new Vector3(32, 66, 32), slots.playerSpawnPosition);
        Assert.Equal(hero.user.userId, Players.PlayerActor.UserId);
        // A nonzero EndTimestamp shows that the round end reached the client.
        Assert.NotEqual(0, SingletonManager.Get<TelnoFen.MagicCraft.Infrastructure.TimeManager>().EndTimestamp);
        Assert.True(Pump(() => All<UILabel>().Any(l => l.text != null && l.text.EndsWith(" FPS"))), "no framerate shown");

        // Placing the player locally has to reach the server through the periodic status message;
        // the server's stored position must match within 0.01.
        Players.PlayerController.Place(new Vector3(40, 65, 41), Vector3.zero);
        Assert.True(Pump(() => (OnServer(hero.user.userId).Position - new Vector3(40, 65, 41)).magnitude < 0.01f), "status not sent");
    }

    [Fact]
    public void OtherPlayer_AppearsMovesChangesHandAndLeaves()
    {
        Join();
        var friend = Hero("Friend");
        Other other = Enter(friend);

        RemotePlayerActor actor = null;
        // TryGetValue fills actor once the remote player appears, and later asserts use it.
        Assert.True(Pump(() => Players.RemotePlayerActors.TryGetValue(friend.user.userId, out actor)), "not shown");
        Assert.Equal("Friend", actor.Nickname);
        other.Move(new Vector3(50, 65, 50));
        Assert.True(Pump(() => (actor.GameObject.transform.position - new Vector3(50, 65, 50)).magnitude < 0.05f), "not moved");
        // A look update with hand 3 must become the remote actor's HandArtikul.
        other.Client.Send(ClientToServerMessageId.PLAYER_LOOK_UPDATE, new PlayerLooksMessage { userId = friend.user.userId, hand = 3 });
        Assert.True(Pump(() => actor.HandArtikul == 3));

        // After PLAYER_QUIT the actor is removed and its GameObject destroyed; Unity's overloaded
        // == makes a destroyed object compare equal to null.
        other.Client.Send(ClientToServerMessageId.PLAYER_QUIT, new NullMessage());
        Assert.True(Pump(() => Players.RemotePlayerActors.Count == 0), "still shown");
        Assert.True(actor.GameObject == null);
    }

    [Fact]
    public void RemoteVoxelChange_AppliedToTheIsland_AndSentToJoiningPlayers()
    {
        Join();
        var friend = Hero("Friend");
        Other other = Enter(friend);
        // Converts world position (40,65,40) into the chunk and in-chunk indices that VOXEL_CREATE
        // carries.
        var key = new TelnoFen.VoxelEngine.VoxelKey(40, 65, 40);
        TelnoFen.VoxelEngine.VoxelMath.GlobalKeyToIndex3D(key, out int chunk, out int voxel);
        lock (Server)
            Server.InventoryOf(friend.character).Slots.TryAddToSlot("p5", 3, 1);
        other.Client.Send(ClientToServerMessageId.VOXEL_CREATE, new VoxelStateChangeMessage { chunkIndex3D = chunk, voxelIndex3D = voxel, value = 3, slotName = "p5" });

        var wrap = new TelnoFen.VoxelEngine.VoxelWrap();
        // Reads the voxel through the game's VoxelManager on each pumped frame until value 3
        // appears.
        Assert.True(Pump(() => { SingletonManager.Get<TelnoFen.VoxelEngine.VoxelManager>().GetVoxel(wrap, key); return wrap.Value == 3; }), "block not there");
        Assert.Equal(0, SlotLogic.GetSlotByCode(Server.InventoryOf(friend.character).Slots.slots, "p5").count);
    }

    [Fact]
    public void ClickOnPlayer_Targets_SecondClickAttacks_FarAwayTargetIsLost()
    {
        var hero = Join();
        var friend = Hero("Friend");
        Other other = Enter(friend);
        Vector3 feet = Players.PlayerController.position;
        // Puts the friend 3.2 along z from the hero's feet, where the centre click lands on it and
        // an attack can reach.
        other.Move(feet + new Vector3(0, 0, 3.2f));
        Assert.True(Pump(() => Players.RemotePlayerActors.TryGetValue(friend.user.userId, out var a) && (a.GameObject.transform.position - (feet + new Vector3(0, 0, 3.2f))).magnitude < 0.01f));

        // The first click only selects the target locally, and the selection is then sent to the
        // server.
        ClickAtCenter();
        Assert.Equal(friend.user.userId, Players.TargetUserId);
        Assert.True(Pump(() => OnServer(hero.user.userId).Target == friend.user.userId), "target not sent");

        // A second click on the selected target attacks: the other player gets ATTACK_SUCCEED for
        // 5 damage, and the backend logs it as "attacker>target damage".
        ClickAtCenter();
        Assert.True(Pump(() => other.Hits.Count == 1), "no hit");
        Assert.Equal(friend.user.userId, other.Hits[0].userId);
        Assert.Equal(5f, other.Hits[0].damage);
        Assert.Equal(hero.user.userId + ">" + friend.user.userId + " 5", Server.Attacks.Single());

        // Moving the friend 40 away clears the target both in the game (-1) and on the server.
        other.Move(feet + new Vector3(0, 0, 40));
        Assert.True(Pump(() => Players.TargetUserId == -1 && OnServer(hero.user.userId).Target == -1), "target not lost");
        Assert.Null(Players.TargetManager.CurrentTarget);
    }

    [Fact]
    public void TargetCycling_NearestFirst_InRangeOnly_FollowsWhoLeavesAndComes()
    {
        Join();
        Vector3 feet = Players.PlayerActor.GameObject.transform.position;
        // An actor spawned z units along z from the hero's feet, named "P" plus its id.
        TelnoFen.Data.ActorData At(int userId, float z) => new TelnoFen.Data.ActorData { userId = userId, nickname = "P" + userId, spawnPosition = feet + new Vector3(0, 0, z) };
        var targets = Players.TargetManager;
        // Advances the cycle once and returns the id of the chosen target.
        int Next() { targets.SelectNextTargetByDistance(); return targets.CurrentTarget.TargetActor.UserId; }

        Players.SetActors(new[] { At(901, 8), At(902, 4), At(903, 50) });
        // Two frames let the manager take in the new actors before cycling starts.
        Frames(2);
        Assert.Equal(new[] { 902, 901, 902 }, new[] { Next(), Next(), Next() });   // 903 is beyond the maximum range

        Players.SetActors(new[] { At(901, 8), At(903, 50), At(904, 6) });           // 902 leaves as 904 comes
        Frames(2);
        // After the change, 904 at 6 is nearest and 901 at 8 comes next; 903 at 50 stays out of
        // range.
        Assert.Equal(new[] { 904, 901 }, new[] { Next(), Next() });
    }

    [Fact]
    public void TargetPanelVisit_LoadsTheOtherPlayersIsland()
    {
        Join();
        var friend = Hero("Friend");
        Other other = Enter(friend);
        other.Move(Players.PlayerController.position + new Vector3(0, 0, 3.2f));
        Assert.True(Pump(() => Players.RemotePlayerActors.ContainsKey(friend.user.userId)));
        Frames(30);
        ClickAtCenter();
        Assert.Equal(friend.user.userId, Players.TargetUserId);

        // Key O on a targeted player starts a visit to that player's island.
        Host.PressKey(KeyCode.O);
        Reach(GameStateType.OtherPlayerIsland);
        // The visit records the target's persId and fetches its chunks exactly once from realm 1.
        Assert.Equal(friend.character.persId, DataStorage.otherPlayerId);
        Assert.True(Pump(() => Players.PlayerController.Enabled, 60000), "visit not started");
        Assert.Equal(1, Server.CountRequests("POST realm/1 other_player_island_chunks"));
    }

    [Fact]
    public void HandItem_SelectedByKey_ShownSwungAndSentToOthers()
    {
        var hero = Hero("Hero");
        // Added before the hero joins, so item 11 is already in the restored inventory.
        lock (Server)
            Server.InventoryOf(hero.character).Slots.TryAddToSlot("p4", 11, 1);
        var friend = Hero("Friend");
        Join(hero);
        Other other = Enter(friend);

        // Alpha5 picks slot p4, which holds item 11.
        Host.PressKey(KeyCode.Alpha5);
        // The choice reaches the other player as a look message with hand 11.
        Assert.True(Pump(() => other.Looks.Any(l => l.userId == hero.user.userId && l.hand == 11)), "look not sent");
        Transform weapon = SingletonManager.Get<TelnoFen.Infrastructure.CameraManager>().WeaponCamera.transform;
        // The tool model must appear under the weapon camera; inactive children are included in
        // the search.
        Assert.True(Pump(() => weapon.GetComponentsInChildren<Transform>(true).Any(t => t.name == "Instrument:1")), "tool not in hand");

        HandController hand = Players.PlayerController.handController;
        int hits = 0;
        hand.HitEvent += (s, e) => hits++;
        ClickAtCenter();
        Frames(60);
        // One click gives exactly one HitEvent even after 60 frames, so the swing does not repeat
        // after the button is released.
        Assert.Equal(1, hits);
    }

    [Fact]
    public void Sounds_LoadedFromTheDataFolder_AmbientCrossFadesToATrack()
    {
        Join();
        SoundManager sounds = SingletonManager.Get<SoundManager>();
        // Every registered sound needs a clip loaded from the .ogg files Launch wrote.
        Assert.True(Pump(() => sounds.sounds.Values.All(s => s.clip != null)), "clips not loaded");
        // Ambient music plays on the manager's own AudioSource with a clip named ambient_*.
        Assert.True(Pump(() => sounds.gameObject.GetComponent<AudioSource>().isPlaying), "no ambient music");
        Assert.StartsWith("ambient_", sounds.gameObject.GetComponent<AudioSource>().clip.name);
        // Clears the record of played clips, so only the next sound is counted: HitStone must play
        // dig_stone.
        AudioSource.Played.Clear();
        sounds.PlaySound(Vector3.zero, SoundGroups.HitStone);
        Assert.Equal("dig_stone", AudioSource.Played.Single().name);
    }

    [Fact]
    public void ServerEndsTheRound_PlayerGoesHome()
    {
        Join();
        // Ending the round on the shared fork must send the player back to the private island.
        GameServer.EndRound(Server, Fork().forkId);
        Reach(GameStateType.PrivateIsland);
    }

    [Fact]
    public void ServerError_RestartDialog()
    {
        var hero = Join();
        // Empties p0 on the server only, so the client's swap of p0 and p1 disagrees with the
        // server and comes back as a dialog starting "Server error ".
        lock (Server)
            SlotLogic.SetSlot(Server.InventoryOf(hero.character).Slots.slots, "p0", 0, 0);
        SlotManager slots = SingletonManager.Get<SlotManager>();
        slots.SwapSlotsContents(SlotLogic.GetSlotByCode(slots.slots, "p0"), SlotLogic.GetSlotByCode(slots.slots, "p1"));
        Assert.True(Pump(() => Host.Roots.SelectMany(r => r.GetComponentsInChildren<UIDialogWindowHierarchy>()).Any(d => d.message.text.StartsWith("Server error "))), "no dialog");
    }

    [Fact]
    public void Limbo_JoinsAnOpenPvpCopy()
    {
        // Without a PvP fork the hero starts on the private island; switching to LimboIsland must
        // join the open copy and record it in the inventory.
        var hero = Hero("Hero", false);
        Launch(hero);
        Reach(GameStateType.PrivateIsland);
        GameStateSwitcher.LoadGameStateAsync(GameStateType.LimboIsland);
        Reach(GameStateType.CommonIsland);
        Assert.NotNull(Server.InventoryOf(hero.character).PvpFork);
        Assert.True(Pump(() => Unet.Synced), "not in sync");
    }

    [Fact]
    public void Limbo_WithoutSession_TheRefusalShownWithRestart()
    {
        // No saved session: Limbo started from the command line must show "Session expired" with a
        // restart button and stay in LimboIsland.
        Launch(default, "-gamestate", "LimboIsland");
        Assert.True(Pump(() => TestFrames.All<UIDialogWindowHierarchy>().Any(d => d.gameObject.activeInHierarchy && d.message.text == "Session expired"
            && d.okButtonMessage.text == Localisations.Get("UI_RestartButton"))), "no error shown");
        Assert.Equal(GameStateType.LimboIsland, State.type);
    }

    [Fact]
    public void Chat_HistorySendSwitchChannelAndReportAbuse()
    {
        var hero = Hero("Hero", false);
        var friend = Hero("Friend", false);
        // Seeds the first channel with one message from Friend before launch, so it reaches the
        // client as history.
        lock (Server)
            Server.ChatChannels[0].Messages.Add(new Interlace.Amf.AmfObject { Properties = { ["pers_id"] = friend.character.persId, ["pers_name"] = "Friend", ["pers_type"] = 1, ["text"] = "hello", ["ts"] = 1.5e9 } });
        Launch(hero);
        // Chat connects as early as InitSession.
        Reach(GameStateType.InitSession);
        ChatManager chat = SingletonManager.Get<ChatManager>();
        Assert.True(Pump(() => chat.GetFirstChannel().Messages.Count == 1), "no history");
        UIChatRootHierarchy view = chat.chatView.charHierarchy;
        // The closed chat shows the unread count as "Chat: +1".
        Assert.True(Pump(() => view.MessagesTable.transform.childCount == 1 && view.ShowLabel.text == "Chat: +1"));
        Assert.Contains("hello", view.MessagesTable.GetComponentInChildren<UILabel>(true).text);

        // SendMessage("OnClick") runs the buttons' click handlers the way a real click would.
        view.ShowButton.SendMessage("OnClick");
        view.MessageField.value = "hi all";
        Assert.True(Pump(() => view.SendButton.isEnabled));
        view.SendButton.SendMessage("OnClick");
        Assert.True(Pump(() => chat.GetFirstChannel().Messages.Count == 2), "not echoed");
        Assert.True(view.SendButton.isEnabled, "one message of the three allowed disabled the send");
        Assert.Equal("hi all", (string)Server.ChatChannels[0].Messages[1].Properties["text"]);
        Assert.True(Pump(() => view.MessagesTable.GetComponentsInChildren<UILabel>().Any(l => l.text.Contains("hi all") && l.isVisible)), "the line is not shown");

        // The channel button switches to Trade, whose message table starts empty.
        view.ChannelButton.SendMessage("OnClick");
        Assert.Equal("Trade", view.ChannelLabel.text);
        Assert.True(Pump(() => view.MessagesTable.transform.childCount == 0));
        Frames(400);
        view.MessageField.value = "selling wood";
        view.SendButton.SendMessage("OnClick");
        Assert.True(Pump(() => Server.ChatChannels[1].Messages.Count == 1 && view.MessagesTable.transform.childCount == 1));

        // The backend stores the abuse report as "reporter>reported: text".
        chat.Send(chat.Abuse("general", friend.character.persId, "hello"));
        Assert.True(Pump(() => Server.AbuseReports.Count == 1));
        Assert.Equal(hero.character.persId + ">" + friend.character.persId + ": hello", Server.AbuseReports[0]);
    }

    [Fact]
    public void Chat_ClosedByTheServer_ReconnectedInAFrame_LeftChatStaysLeft()
    {
        Launch(Hero("Hero", false));
        Reach(GameStateType.InitSession);
        ChatManager chat = SingletonManager.Get<ChatManager>();
        // One history request shows that the chat has connected.
        Assert.True(Pump(() => Server.CountRequests("CHAT get_history") == 1), "not connected");
        // A reconnect delay of 1; the 1500 ms sleep below outlasts it while no frame runs.
        TelnoFen.MagicCraft.Content.ContentMap.ClientSettings.ChatReconnectDelay = 1;
        chat.Send(chat.LeaveChat()); // the server closes the socket
        Assert.True(Pump(() => !chat.Ready), "no reconnect begun");
        System.Threading.Thread.Sleep(1500); // the delay passes while no frame runs
        Assert.False(chat.Ready, "connected off the main thread, between frames");
        // Reconnection happens only once frames run again, and it makes a second history request.
        Assert.True(Pump(() => Server.ChatListeners.Count == 1 && Server.CountRequests("CHAT get_history") == 2), "not reconnected");

        chat.Disconnect();
        Assert.True(Pump(() => Server.ChatListeners.Count == 0), "not left");
        // After an explicit disconnect the listener count must stay 0 for the whole 2500 limit;
        // Pump returning false means it never rejoined.
        Assert.False(Pump(() => Server.ChatListeners.Count == 1, 2500), "rejoined the chat it left");
    }

    [Fact]
    public void Chat_LinesOfMessagesWithoutASenderType_Formatted()
    {
        var channel = new Channel();
        // Generated messages have no sender type, and each one must still render with the
        // "[FFFFFF][u]" prefix.
        TestChatFiller.GenerateTestChat(channel, 3);
        Assert.All(channel.Messages, m => Assert.Contains("[FFFFFF][u]", m.ToBBString()));
    }

    [Fact]
    public void UnityServer_LoadsAndListens_TestMessagesLogged()
    {
        var log = new StringWriter();
        TextWriter error = Console.Error;
        // Console errors go to a synchronized writer so writers on any thread can share it;
        // finally restores the original writer.
        Console.SetError(TextWriter.Synchronized(log));
        try
        {
            // A fresh free port, so the game's server listens apart from the backend's UNet port.
            int port = Backend.FreePort();
            Launch(default, "-gamestate", "UnityServer", "-port", port.ToString());
            Reach(GameStateType.UnityServer);
            Assert.True(Pump(() => NetworkServer.active && NetworkServer.listenPort == port), "not listening");
            Assert.True(SingletonManager.Contains<TelnoFen.VoxelEngine.VoxelManager>() && SingletonManager.Contains<PlayerManagerBase>());
            var client = new NetworkClient();
            others_.Add(client);
            // A TEST_MESSAGE sent on connect must be logged as "Test Message ping 1".
            client.RegisterHandler(MsgType.Connect, m => client.Send(ClientToServerMessageId.TEST_MESSAGE, new TestMessage { message = "ping 1" }));
            client.Connect("127.0.0.1", port);
            Assert.True(Pump(() => log.ToString().Contains("Test Message ping 1")), "not logged");
        }
        finally
        {
            Console.SetError(error);
        }
    }

    [Fact]
    public void Transport_ClientStringReachesTheServer()
    {
        var log = new StringWriter();
        TextWriter error = Console.Error;
        Console.SetError(TextWriter.Synchronized(log));
        try
        {
            // Boots the host directly instead of through Launch, then clears the singletons so the
            // event conductor is the only one registered.
            Host.Boot(Path.Combine(AppContext.BaseDirectory, "Resources"), run_);
            SingletonManager.Dispose();
            var events = new UnityEventRuntimeConductor();
            SingletonManager.Add<UnityEvent>(events, false);
            events.Init();
            // The loopback address and a free port go into DataStorage before the conductors are
            // created.
            DataStorage.unetUrl = "127.0.0.1";
            DataStorage.unetPort = Backend.FreePort();
            var server = new TransportLayerNetworkConductor();
            server.Init();
            server.CreateServer();
            var client = new TransportLayerNetworkConductor();
            client.Init();
            // The client opens its own transport host with one connection; both connect and data
            // events are seen only through the captured log.
            client.ConnectToServer(NetworkTransport.AddHost(new HostTopology(new ConnectionConfig(), 1)), 0);
            Assert.True(Pump(() => log.ToString().Contains("NetworkEventType ConnectEvent")), "not connected");
            client.Send("hello");
            Assert.True(Pump(() => log.ToString().Contains("NetworkEventType DataEvent: hello")), "not received");
        }
        finally
        {
            Console.SetError(error);
        }
    }
}
