using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BackendStandIn;
using TelnoFen;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.MagicCraft.Infrastructure;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.MagicCraft;
using TelnoFen.ShapeEngine;
using TelnoFen.Utils;
using TelnoFen.VoxelEngine;
using UnityEngine;
using Xunit;
using static TestFrames;

/// <summary>
/// The island as the player meets it: the game started by its Executer with a saved session (or a
/// -gamestate option), against the backend stand-in on a free port, played with keys and the mouse.
/// The stand-in's island: ground at y 64 over x, z 32..95, the player at (64, 65, 64), a bedrock
/// block at (64, 65, 67).
/// </summary>
public class IslandTests : IDisposable
{
    /// <summary>
    /// The ground block straight below the spawn: the player stands at y 65 on ground at y 64.
    /// </summary>
    static readonly VoxelKey underFeet_ = new VoxelKey(64, 64, 64);
    /// <summary>
    /// Three blocks ahead of the spawn in +z, at the player's height, so a shallow downward aim
    /// hits it.
    /// </summary>
    static readonly VoxelKey bedrock_ = new VoxelKey(64, 65, 67);

    readonly Backend backend_ = Backend.Start(0, Backend.DefaultDataFolder);
    /// <summary>
    /// The Guid in "N" form makes the run folder unique to this instance.
    /// </summary>
    readonly string run_ = Path.Combine(Path.GetTempPath(), "island-tests", Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Set only when Launch runs without options; ServerBlock and the inventory lookups depend on
    /// it.
    /// </summary>
    Character hero_;

    public void Dispose()
    {
        StopGame();
        // The command line is static, so it is reset here to keep one fact's options out of the
        // next.
        CommandLineArgumentsConductor.commandLine = new string[0];
        backend_.Stop();
    }

    void Launch(params string[] options)
    {
        // With no options the game finds no -gamestate and starts from the saved session built
        // below; with options, saved stays null.
        CommandLineArgumentsConductor.commandLine = options;
        PersistanceUserData saved = null;
        if (options.Length == 0)
        {
            // A user, an open session and a character in the first realm are created, and their
            // ids are packed into the saved user data the game starts with.
            User user = backend_.State.AddUser("hero@mail.local", "secret1", false);
            Session session = backend_.State.OpenSession(user);
            hero_ = backend_.State.AddCharacter(user, backend_.State.Realms[0], "Hero");
            saved = Saved(user, session.sid, backend_.State.Realms[0].id, hero_.persId);
        }
        TestFrames.Launch(backend_, run_, saved);
    }

    /// <summary>
    /// The player controller of the current PlayerManager singleton, read fresh on each use.
    /// </summary>
    static PlayerController Player => Get<PlayerManager>().PlayerController;

    /// <summary>
    /// The ?. makes this false, not a throw, while the GameState or VoxelSandbox singleton is not
    /// yet made; the hidden splash screen marks the end of loading.
    /// </summary>
    static bool Playing(GameStateType type) => Get<GameState>()?.type == type && Get<VoxelSandbox>()?.PlayerWindowsManager != null
        && !Get<LoadingScreenManager>().SplashScreen.gameObject.activeSelf;

    /// <summary>
    /// Shifting right by 4 gives the 16-block chunk index, flooring negatives: (64, 64, 64) lies in
    /// chunk (4, 4, 4).
    /// </summary>
    static VoxelChunk ChunkOf(VoxelKey key) => Get<VoxelManager>().GetChunk(key.x >> 4, key.y >> 4, key.z >> 4);

    static VoxelWrap Voxel(VoxelKey key)
    {
        // A new wrap per call, so a stored result is not overwritten by a later read.
        var wrap = new VoxelWrap();
        Get<VoxelManager>().GetVoxel(wrap, key);
        return wrap;
    }

    /// <summary>Plays until the island is shown and the player stands on the ground under the spawn.</summary>
    void Play(GameStateType type, Action beforeStart = null, params string[] options)
    {
        Launch(options);
        // The seed edits run under the same lock the tests take when reading backend state.
        if (beforeStart != null)
            lock (backend_.State)
                beforeStart();
        // The player is taken as landed when y is at most 65.01, the top of the ground at 64 plus
        // a small tolerance; the message names the state reached on failure.
        Assert.True(Pump(() => Playing(type) && ChunkOf(underFeet_).State == VoxelChunkState.Rendered && Player.position.y < 65.01f),
            "island not played, in " + Get<GameState>()?.type);
        // Puts the player at the block centre with a level view so every aim starts from (64.5,
        // 65, 64.5); one frame lets the move apply.
        Player.Place(new Vector3(64.5f, 65, 64.5f), Vector3.zero);
        Frames(1);
    }

    void Enter() => Play(GameStateType.PrivateIsland);

    /// <summary>
    /// Keeps the position and sets pitch then yaw; in these facts pitch 89 hits underFeet_, 45 hits
    /// (64, 65, 66) and 20 hits the bedrock.
    /// </summary>
    static void Aim(float pitch, float yaw = 0) => Player.Place(Player.position, new Vector3(pitch, yaw, 0));

    static void Click(int button = 0)
    {
        // The button is down for one frame, then up; the two frames after let the release be
        // handled.
        Host.SetMouseButton(button, true);
        Frames(1);
        Host.SetMouseButton(button, false);
        Frames(2);
    }

    static void Press(KeyCode key)
    {
        // Two frames follow each key press so its effect shows before any assert.
        Host.PressKey(key);
        Frames(2);
    }

    /// <summary>Selects the panel slot (1 for p0) with its number key.</summary>
    static void Select(int number) => Press(KeyCode.Alpha0 + number);

    ushort ServerBlock(VoxelKey key)
    {
        // Reads the backend's island of hero_, so it only works after a saved-session launch.
        lock (backend_.State)
            return backend_.State.IslandOf(hero_).Value(key);
    }

    /// <summary>
    /// Text of the shared pop-up label, compared with localised messages.
    /// </summary>
    static string PopUp => Get<NGUIManager>().UIPopUp.label.text;

    [Fact]
    public void SavedSession_PvpCheckGoesHome_IslandSyncedLoadedStreamedAndPlayable()
    {
        Enter();
        // Entering home sends each of these three requests exactly once.
        Assert.Equal(1, Requests(backend_, "pvp_check"));
        Assert.Equal(1, Requests(backend_, "sync"));
        Assert.Equal(1, Requests(backend_, "island_chunks_all"));
        Assert.True(Player.Enabled);
        Assert.NotEmpty(ChunkOf(underFeet_).views);
        // The hand's article is 4 in both the interaction and the player status after entering.
        Assert.Equal(4, Get<VoxelSandbox>().VoxelInteraction.HandArticulId);
        Assert.Equal(4, Get<PlayerStatus>().handArtikul);

        // Disposed, the interaction no longer aims its ray each frame (the debug view follows that ray).
        Aim(89);
        Frames(1);
        // The debug view's look flag is set while the interaction aims its ray.
        Assert.True(Get<VoxelDebug>().look);
        Get<VoxelSandbox>().VoxelInteraction.Dispose();
        // Cleared by hand, then two frames run; it stays false because the disposed interaction no
        // longer sets it.
        Get<VoxelDebug>().look = false;
        Frames(2);
        Assert.False(Get<VoxelDebug>().look);
    }

    [Fact]
    public void HoldingThePointerOnABlock_CracksThenBreaksIt_ParticlesLootAndTheServerFollow()
    {
        Enter();
        Aim(89);
        // Held, not clicked, so digging advances frame by frame.
        Host.SetMouseButton(0, true);
        Frames(30);
        // After 30 frames the ground still holds its value 2: the dig is under way but not done.
        Assert.Equal(2, Voxel(underFeet_).Value);
        float step = Get<VoxelManager>().Settings.CursorDestroyMaterial.GetFloat("_Step");
        // The crack material's _Step between 1 and 9.9 shows the crack overlay mid-progress.
        Assert.InRange(step, 1f, 9.9f);
        // A 3000 ms wait; the dig itself is fixed at 1 s on the private island (see DigTime).
        Assert.True(Pump(() => Voxel(underFeet_).Value == 0, 3000), "the block was not dug in its fixed 1 s");
        Host.SetMouseButton(0, false);
        GameObject particles = Host.Roots.First(r => r.name == "Particles");
        // The break particles use the block atlas texture.
        Assert.Contains(particles.GetComponentsInChildren<MeshRenderer>(), r => r.sharedMaterial != null && r.sharedMaterial.mainTexture.name == "atlas");
        // The dig goes out with a loot drop, then the loot is picked up in a second request.
        Assert.True(Pump(() => Requests(backend_, "destroy_voxel_and_drop_loot") == 1 && Requests(backend_, "take_loot") == 1, 5000), "the dig and the loot pick-up were not sent");
        Assert.Equal(0, ServerBlock(underFeet_));
        // The single piece of loot, article 2, lands in a 'p' or 'b' slot.
        Assert.Contains(Get<SlotManager>().slots['p'].Concat(Get<SlotManager>().slots['b']), slot => slot.artikul == 2 && slot.count == 1);
    }

    [Fact]
    public void ClickWithABuildingBlock_PlacesItAndRegistersTheBuilding_ClickOnItOpensItsWindow()
    {
        Enter();
        // Number 3 selects panel slot p2, which holds article 6, a building block.
        Select(3);
        Assert.Equal(6, Get<VoxelSandbox>().VoxelInteraction.HandArticulId);
        Aim(45);
        var key = new VoxelKey(64, 65, 66);
        Click();
        Assert.Equal(6, Voxel(key).Value);
        // The same position id keys the building in the client manager and in the server
        // inventory.
        string positionId = key.ToPositionId();
        Assert.True(Get<BuildingsManager>().buildings.ContainsKey(positionId));
        Assert.True(Pump(() => Requests(backend_, "create_voxel") == 1 && ServerBlock(key) == 6, 3000));
        lock (backend_.State)
            Assert.True(backend_.State.InventoryOf(hero_).Buildings.ContainsKey(positionId));
        // Placing the only block empties slot p2 and clears the hand.
        Assert.Equal(0, Get<SlotManager>().slots['p'][2].artikul);
        Assert.Equal(0, Get<VoxelSandbox>().VoxelInteraction.HandArticulId);

        int opened = 0;
        Get<BuildingsManager>().OpenCraftWindow += (s, e) => opened++;
        // Aim 30 hits the placed building itself; the click opens its window and leaves the block
        // at 6.
        Aim(30);
        Click();
        Assert.Equal(1, opened);
        Assert.Equal(6, Voxel(key).Value);
    }

    [Fact]
    public void BuildingAboveTheWorldsTop_RefusedWithTheHeightMessage()
    {
        var top = new VoxelKey(64, 255, 64);
        // The server holds a block of value 3 at the top layer, y 255, before the client loads.
        Play(GameStateType.PrivateIsland, () => backend_.State.IslandOf(hero_).Set(top, 3, 0));
        Assert.True(Pump(() => ChunkOf(top).State == VoxelChunkState.Rendered, 3000));
        // Stands above that block at y 258 looking down, so a build would land above the world's
        // top.
        Player.Place(new Vector3(64.5f, 258, 64.5f), new Vector3(89, 0, 0));
        Click();
        Assert.True(Pump(() => PopUp == Localisations.Get("Message_BuildForbidden_Height"), 3000), "no refusal shown: " + PopUp);
        // The refusal is a message, with no error logged.
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void HoldingG_TurnsTheHeldBlock_PlacedTurnedAndSentSo()
    {
        Enter();
        // Slot p0 holds article 4, as the placed value shows.
        Select(1);
        Host.SetKey(KeyCode.G, true);
        Frames(2);
        // With G held, one frame of Mouse X input turns the held block; 30 more frames let the
        // turn finish.
        Host.SetAxis("Mouse X", 9);
        Frames(1);
        Host.SetAxis("Mouse X", 0);
        Frames(30);
        Host.SetKey(KeyCode.G, false);
        Frames(2);
        Aim(45);
        var key = new VoxelKey(64, 65, 66);
        Click();
        Assert.Equal(4, Voxel(key).Value);
        byte rotation = Voxel(key).Rotation;
        Assert.NotEqual(0, rotation);
        Assert.True(Pump(() => Requests(backend_, "create_voxel") == 1, 3000));
        lock (backend_.State)
            Assert.Equal(rotation, backend_.State.IslandOf(hero_).Changes.Values.SelectMany(c => c.Values).Single().rotation);
    }

    [Fact]
    public void V_TurnsTheBlockAimedAt_RightClickOnlyInspects_QDoesNothingOffCreative()
    {
        Enter();
        Aim(20);
        // V turns the aimed bedrock to rotation 1 without touching its value.
        Press(KeyCode.V);
        Assert.Equal(1, Voxel(bedrock_).Rotation);
        Assert.True(Pump(() => ChunkOf(bedrock_).State == VoxelChunkState.Rendered, 3000));
        // A right click only inspects, and Q held 3 frames outside creative removes nothing: the
        // bedrock stays 10 and the ground at (64, 64, 66) stays 2.
        Click(1);
        Host.SetKey(KeyCode.Q, true);
        Frames(3);
        Host.SetKey(KeyCode.Q, false);
        Assert.Equal(10, Voxel(bedrock_).Value);
        Assert.Equal(2, Voxel(new VoxelKey(64, 64, 66)).Value);
    }

    [Fact]
    public void DiggingBedrock_NeverBreaks_TheSwingShowsIndestructible()
    {
        Enter();
        Aim(20);
        Host.SetMouseButton(0, true);
        // The refusal appears within 5000 ms; 60 more held frames show the block still does not
        // break.
        Assert.True(Pump(() => PopUp == Localisations.Get("Message_BlockIndestructable"), 5000), "no refusal shown: " + PopUp);
        Frames(60);
        Host.SetMouseButton(0, false);
        Assert.Equal(10, Voxel(bedrock_).Value);
        // Neither dig request, with or without loot, is ever sent for bedrock.
        Assert.Equal(0, Requests(backend_, "destroy_voxel_and_drop_loot") + Requests(backend_, "destroy_voxel"));
    }

    [Fact]
    public void ChangesKeptByTheServer_AppliedOnEntering_AndADigSurvivesAReturn()
    {
        var stone = new VoxelKey(65, 65, 65);
        // Seeds value 3 with rotation 5 at (65, 65, 65) on the server before entering.
        Play(GameStateType.PrivateIsland, () => backend_.State.IslandOf(hero_).Set(stone, 3, 5));
        Assert.Equal(3, Voxel(stone).Value);
        Assert.Equal(5, Voxel(stone).Rotation);

        Aim(89);
        Host.SetMouseButton(0, true);
        Assert.True(Pump(() => Voxel(underFeet_).Value == 0, 3000));
        Host.SetMouseButton(0, false);
        Assert.True(Pump(() => ServerBlock(underFeet_) == 0, 3000));
        // Reloads the private island; the second full chunk fetch must bring back the dug hole.
        GameStateSwitcher.LoadGameStateAsync(GameStateType.PrivateIsland);
        Assert.True(Pump(() => Requests(backend_, "island_chunks_all") == 2 && Playing(GameStateType.PrivateIsland) && ChunkOf(underFeet_).State == VoxelChunkState.Rendered));
        Assert.Equal(0, Voxel(underFeet_).Value);
        Assert.Equal(3, Voxel(stone).Value);
        // The rating window opens on this return home.
        Assert.True(Pump(() => All<RateMeWindowHierarchy>().Any(w => w.gameObject.activeInHierarchy), 3000), "no rating asked on the return home");
    }

    [Fact]
    public void ABlockTheRealmRefuses_ShownAsAServerError()
    {
        Enter();
        lock (backend_.State)
            backend_.State.InventoryOf(hero_).Slots.slots['p'][2].count = 0;
        Select(3);
        Aim(45);
        Click();
        Assert.Equal(6, Voxel(new VoxelKey(64, 65, 66)).Value);
        // The error dialog names the refused voxel's coordinates.
        Assert.True(Pump(() => All<UIDialogWindowHierarchy>().Any(d => d.gameObject.activeInHierarchy && d.message.text.Contains("voxel 64 65 66")), 3000), "no error shown");
    }

    [Fact]
    public void AdminPressesI_DebugOverlayNamesTheBlockAimedAtAndWhetherItMayChange()
    {
        // Registered as admin before the game starts, so the session comes with admin rights.
        Play(GameStateType.PrivateIsland, () => backend_.State.Admins.Add("hero@mail.local"));
        Aim(20);
        Frames(2);
        Press(KeyCode.I);
        DebugHierarchy overlay = Get<VoxelDebug>().debugHierarchy;
        Assert.True(overlay.gameObject.activeSelf);
        Assert.Contains("Can change: True", overlay.Text.text);
        Assert.Contains("Look: " + bedrock_, overlay.Text.text);
        // Position shown as x, y, z with one decimal, joined by "x".
        Assert.Contains("Player pos: 64.5x65.0x64.5", overlay.Text.text);
        Press(KeyCode.I);
        Assert.False(overlay.gameObject.activeSelf);
    }

    [Fact]
    public void PortalOfTheIsland_LoadedAsAShape_ClickOpensTheSelectionOfItsTargetIsland()
    {
        Enter();
        // The island has exactly one shape, the portal, at (40, 65, 40).
        Shape portal = Get<ShapeManager>().Shapes.Single();
        Assert.Equal(new Vector3(40, 65, 40), portal.transform.position);
        Assert.True(portal.IsPrivateIsland);
        ShapeEventArgs clicked = null;
        Get<ShapeManager>().ShapeClicked += (s, e) => clicked = e;
        // Placed south of the portal looking forward and down at it; with a building block in hand
        // the click hits the portal and creates no voxel.
        Player.Place(new Vector3(40.5f, 65, 37.5f), new Vector3(35, 0, 0));
        Frames(2);
        Select(3);
        Click();
        Assert.Same(portal, clicked.Shape);
        Assert.Equal(0, Requests(backend_, "create_voxel"));
        // Counted before any more frames run: the open window asks again every 5 s of frame time.
        Assert.True(SpinWait.SpinUntil(() => Requests(backend_, "pvp_instances") > 0, 30000), "the click asked for no copies");
        // Spinning and sleeping run no frames, so the count of 1 shows the click asked only once.
        Thread.Sleep(200);
        Assert.Equal(1, Requests(backend_, "pvp_instances"));
        Assert.True(Pump(() => All<SelectIslandButtonHierarchy>().Any(b => b.gameObject.activeInHierarchy && b.NameLabel.text == "Arena 1-1")), "no copy of the portal's island");
        // The window shows the description of common island 1.
        Assert.Equal(ContentMap.CommonIslands[1].description, Visible<SelectIslandWindowHierarchy>().Description.text);
    }

    [Fact]
    public void OfflineSandbox_CreativeWithoutServer_BlocksBuiltAndRemovedFreely()
    {
        ContentMap.ClientSettings = null; // as in a new process: the backend in this one has filled the content
        Play(GameStateType.OfflineSandbox, null, "-gamestate", "OfflineSandbox");
        VoxelInteraction interaction = Get<VoxelSandbox>().VoxelInteraction;
        // Creative mode with article 1 in hand.
        Assert.True(interaction.creativeMode);
        Assert.Equal(1, interaction.HandArticulId);
        Aim(20);
        // In creative a right click removes even bedrock.
        Click(1);
        Assert.Equal(0, Voxel(bedrock_).Value);
        Aim(89);
        // Q looking down clears an area around the player: (62, 62, 62) and (66, 64, 66) become 0,
        // while (67, 63, 64) keeps value 1.
        Press(KeyCode.Q);
        Assert.Equal(0, Voxel(new VoxelKey(62, 62, 62)).Value);
        Assert.Equal(0, Voxel(new VoxelKey(66, 64, 66)).Value);
        Assert.Equal(1, Voxel(new VoxelKey(67, 63, 64)).Value);
        // Offline play sends no POST to the backend.
        Assert.DoesNotContain(backend_.State.Requests, r => r.StartsWith("POST"));
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// Tab and a click set the selection's corners: on the bedrock (which also puts the hand's dirt
    /// in front of it, at (64, 65, 66)) and on the ground under the feet: (64, 64, 64)..(64, 65, 67).
    /// </summary>
    static void SelectInFrontOfThePlayer()
    {
        Aim(20);
        // Tab is held across both clicks so they set corners instead of digging.
        Host.SetKey(KeyCode.Tab, true);
        Click();
        Aim(89);
        Click();
        Host.SetKey(KeyCode.Tab, false);
        Assert.Equal(1, Voxel(new VoxelKey(64, 65, 66)).Value);
    }

    [Fact]
    public void Editor_SelectCopyTurnPasteFillReplaceClear()
    {
        Play(GameStateType.OfflineSandbox, null, "-gamestate", "OfflineSandbox");
        SelectInFrontOfThePlayer();
        // Copy, turn and paste: the bedrock shows up at (67, 65, 64), dirt at (66, 65, 64) and
        // ground at (67, 64, 64).
        Press(KeyCode.PageUp);
        Press(KeyCode.Keypad2);
        Press(KeyCode.PageDown);
        Assert.Equal(10, Voxel(new VoxelKey(67, 65, 64)).Value);
        Assert.Equal(1, Voxel(new VoxelKey(66, 65, 64)).Value);
        Assert.Equal(2, Voxel(new VoxelKey(67, 64, 64)).Value);

        // Insert fills the selection with the held article 1.
        Press(KeyCode.Insert);
        Assert.Equal(1, Voxel(new VoxelKey(65, 65, 64)).Value);
        Assert.Equal(1, Voxel(new VoxelKey(67, 64, 64)).Value);
        // Home, then selecting slot 3 and pressing End, swaps the filled block for article 3.
        Press(KeyCode.Home);
        Select(3);
        Press(KeyCode.End);
        Assert.Equal(3, Voxel(new VoxelKey(65, 65, 64)).Value);
        // Delete clears up to x 67 but leaves (68, 64, 64), so the selection ends at x 67.
        Press(KeyCode.Delete);
        Assert.Equal(0, Voxel(new VoxelKey(67, 64, 64)).Value);
        Assert.Equal(2, Voxel(new VoxelKey(68, 64, 64)).Value);
    }

    [Fact]
    public void Editor_BoxSavedToAFileAndLoadedBackThroughItsWindow()
    {
        Play(GameStateType.OfflineSandbox, null, "-gamestate", "OfflineSandbox");
        SelectInFrontOfThePlayer();
        Press(KeyCode.PageUp);
        // After a copy, KeypadPlus opens the window with its save widget.
        Press(KeyCode.KeypadPlus);
        LoadSaveVoxelBoxHierarchy window = Host.Roots.SelectMany(r => r.GetComponentsInChildren<LoadSaveVoxelBoxHierarchy>()).Single();
        Assert.True(window.SaveWidget.gameObject.activeInHierarchy);
        window.SaveName.value = "house";
        window.SaveButton.SendMessage("OnClick");
        // The box is saved in VoxelBoxes next to the project folder (dataPath minus "Assets"),
        // with a name ending in _house.mcb.
        string file = Directory.GetFiles(Path.Combine(Application.dataPath.Replace("Assets", ""), "VoxelBoxes"), "*_house.mcb").Single();
        Assert.False(window.gameObject.activeInHierarchy);

        // Delete clears the selection, removing the bedrock so the load can be seen.
        Press(KeyCode.Delete);
        Assert.Equal(0, Voxel(bedrock_).Value);
        Press(KeyCode.KeypadMinus);
        Assert.True(window.LoadWidget.gameObject.activeInHierarchy);
        // The load list shows each saved box by its file name without extension.
        UIButton item = window.LoadTable.GetComponentsInChildren<UIButton>().Single(b => b.GetComponentInChildren<UILabel>().text == Path.GetFileNameWithoutExtension(file));
        item.SendMessage("OnClick");
        // Pasting the loaded box brings back the bedrock and the dirt.
        Press(KeyCode.PageDown);
        Assert.Equal(10, Voxel(bedrock_).Value);
        Assert.Equal(1, Voxel(new VoxelKey(64, 65, 66)).Value);
    }

    [Fact]
    public void VoxelGeneratorState_StartsWithTheVoxelSetAndLeavesCleanly()
    {
        Launch("-gamestate", "VoxelGenerator");
        // Waits for the generator state and its VoxelManager before running frames.
        Assert.True(Pump(() => Get<GameState>() is VoxelGeneratorGameState && Get<VoxelManager>() != null));
        Frames(10);
        // Leaving for the main menu must log no errors.
        GameStateSwitcher.LoadGameStateAsync(GameStateType.MainMenu);
        Assert.True(Pump(() => Get<GameState>()?.type == GameStateType.MainMenu));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void DigTime_FromTheBlockAndTheToolInHand_FixedOnThePrivateIsland()
    {
        InventoryTests.LoadContent();
        // The singletons are rebuilt because GetDigTime reads the GameState type, as the switch
        // further down shows.
        SingletonManager.Dispose();
        SingletonManager.Init("dig");
        SingletonManager.Add<GameState>(new SandboxGameState { type = GameStateType.OfflineSandbox }, false);
        var tools = new InstrumentInteraction();
        // Block 3 digs in 1.5 s with tool 11, but in 6 s with tool 12 or 4; block 11 with tool 11
        // takes 0.3 s, and unknown block 99 takes 1 s.
        Assert.Equal(1.5f, tools.GetDigTime(3, 11), 3);
        Assert.Equal(6f, tools.GetDigTime(3, 12), 3);
        Assert.Equal(6f, tools.GetDigTime(3, 4), 3);
        Assert.Equal(0.3f, tools.GetDigTime(11, 11), 3);
        Assert.Equal(1f, tools.GetDigTime(99, 11), 3);
        // On the private island the time is fixed at 1 s whatever the block and tool.
        SingletonManager.Get<GameState>().type = GameStateType.PrivateIsland;
        Assert.Equal(1f, new InstrumentInteraction().GetDigTime(3, 11), 3);
    }

    [Fact]
    public void IslandRules_PrivateChangeableArea_CommonIslandForbiddenBoxes_Flags()
    {
        var home = new Island(new IslandsEntries { intKey = 1, client_map_file = "home.map", changeable_area_x1 = 10, changeable_area_z1 = 20, changeable_area_x2 = 50, changeable_area_z2 = 60 });
        // Both corners of the x and z area count as inside; y 256 is allowed and 257 is not.
        Assert.True(home.IsAllowChange(new VoxelKey(10, 0, 20)));
        Assert.True(home.IsAllowChange(new VoxelKey(50, 256, 60)));
        Assert.False(home.IsAllowChange(new VoxelKey(9, 0, 20)));
        Assert.False(home.IsAllowChange(new VoxelKey(50, 257, 60)));
        Assert.True(home.CanDig && home.CanBuild && !home.IsInstantTeleportation);

        // Entry 2 belongs to island 4, so only entry 1's box (5..6 on each axis) holds for island
        // 3.
        ContentMap.CommonIslandInvariableAreas = new Dictionary<int, CommonIslandInvariableAreasEntries>
        {
            [1] = new CommonIslandInvariableAreasEntries { island_id = 3, x1 = 5, y1 = 5, z1 = 5, x2 = 6, y2 = 6, z2 = 6 },
            [2] = new CommonIslandInvariableAreasEntries { island_id = 4, x1 = 0, y1 = 0, z1 = 0, x2 = 255, y2 = 255, z2 = 255 },
        };
        // Flags 0b101 give dig and instant teleport but not build.
        var arena = new Island(new CommonIslandsEntries { intKey = 3, map_file = "arena.map", flags = 0b101 });
        Assert.False(arena.IsAllowChange(new VoxelKey(6, 6, 6)));
        Assert.True(arena.IsAllowChange(new VoxelKey(7, 6, 6)));
        Assert.True(arena.CanDig && !arena.CanBuild && arena.IsInstantTeleportation);
        // An island made from a map path alone allows changes anywhere, even at y 300 or negative
        // x.
        Assert.True(new Island("content/islands/any.map").IsAllowChange(new VoxelKey(-5, 300, 0)));
    }

    [Fact]
    public void VoxelBox_TurnedFourTimesIsItselfAgain_SavedAndLoaded_ABadFileChangesNothing()
    {
        Host.Boot(Path.Combine(Path.GetTempPath(), "island-box", "res"), Path.Combine(Path.GetTempPath(), "island-box", "run"));
        SingletonManager.Dispose();
        SingletonManager.Init("box");
        SingletonManager.Add<ThreadManager>(false);
        var manager = new VoxelManager();
        SingletonManager.Add(manager, false);
        manager.Init();
        // Chunks 0 and 1 along x are made, covering x 0..31 for the pastes at x 16 and 20.
        for (int x = 0; x < 2; x++)
            manager.GetChunk(x, 0, 0).Init(false);
        // Value 5 with rotation 6 at local (1, 2, 3), and value 7 at the origin.
        manager.GetChunk(0, 0, 0).SetVoxel(VoxelMath.KeyToIndexHex(1, 2, 3), 5, false, false, 6);
        manager.GetChunk(0, 0, 0).SetVoxel(VoxelMath.KeyToIndexHex(0, 0, 0), 7, false, false);

        var box = new VoxelBoxHolder();
        // Corners are inclusive, so the box measures 2 by 3 by 4.
        box.GetFrom(manager, new VoxelKey(0, 0, 0), new VoxelKey(1, 2, 3));
        box.RotateXplus90();
        // A turn about x swaps the y and z sizes: (2, 3, 4) becomes (2, 4, 3).
        Assert.Equal(new VoxelKey(2, 4, 3), box.scale);
        box.RotateXplus90();
        box.RotateXplus90();
        box.RotateXplus90();
        // After four turns the box is as taken; pasting at x 16 puts the voxel from (1, 2, 3) at
        // (17, 2, 3), rotation kept.
        box.SetTo(manager, new VoxelKey(16, 0, 0), false);
        VoxelWrap wrap = new VoxelWrap();
        manager.GetVoxel(wrap, new VoxelKey(17, 2, 3));
        Assert.Equal((5, 6), (wrap.Value, wrap.Rotation));
        manager.GetVoxel(wrap, new VoxelKey(16, 0, 0));
        Assert.Equal(7, wrap.Value);

        var loaded = new VoxelBoxHolder();
        loaded.Deserialize(box.Serialize());
        // A short buffer with a bad header throws InvalidDataException and leaves the loaded box
        // as it was.
        Assert.Throws<InvalidDataException>(() => loaded.Deserialize(new byte[] { (byte)'M', (byte)'C', (byte)'B', 9 }));
        Assert.Equal(new VoxelKey(2, 3, 4), loaded.scale);
        // Mirroring z in a depth-4 box moves z 3 to 0, so the value 5 lands at (21, 2, 0) when
        // pasted at x 20.
        loaded.MirrorZ();
        loaded.SetTo(manager, new VoxelKey(20, 0, 0), true);
        manager.GetVoxel(wrap, new VoxelKey(21, 2, 0));
        Assert.Equal(5, wrap.Value);
        SingletonManager.Dispose();
    }
}
