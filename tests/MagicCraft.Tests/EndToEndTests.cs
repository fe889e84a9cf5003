/*
 * Plays the game end to end through a PlayerDriver that takes text commands (wait, click, drag,
 * key, mouse, axis, frames) and answers each with a result string, while a test backend keeps the
 * server-side state. The constructor points the auth and deploy addresses at the backend's port
 * before starting the player, and Dispose quits the player before stopping the backend. Each test
 * types a script, waits with Reach for a condition on game state, chunk meshes or the screen dump,
 * then checks what the player shows against what the backend recorded.
 */
using System;
using System.IO;
using System.Linq;
using BackendStandIn;
using PlayerStandIn;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.GameStates;
using UnityEngine;
using Xunit;

/// <summary>
/// The main path as a person plays it, typed into the Player's own command handling, against the
/// backend stand-in on a free port.
/// </summary>
public class EndToEndTests : IDisposable
{
    readonly Backend backend_ = Backend.Start(0, Backend.DefaultDataFolder);
    /// <summary>
    /// Reused by Start, so a player restarted within the same test finds the session it saved.
    /// </summary>
    readonly string run_ = Path.Combine(Path.GetTempPath(), "end-to-end-tests", Guid.NewGuid().ToString("N"));
    PlayerDriver player_;

    public EndToEndTests()
    {
        ServerConfig.AUTH_BASE_URL = ServerConfig.DEPLOY_BASE_URL = "127.0.0.1:" + backend_.Port;
        player_ = Start();
    }

    /// <summary>The player started on the test's run folder (a new start keeps its saved session).</summary>
    PlayerDriver Start() => PlayerDriver.Start(Path.Combine(AppContext.BaseDirectory, "Resources"), run_, new string[0]);

    /// <summary>The guest's inventory as the backend keeps it.</summary>
    PlayerInventory Inventory => backend_.State.InventoryOf(backend_.State.Characters.Values.Single());

    public void Dispose()
    {
        player_.Execute("quit");
        backend_.Stop();
    }

    /// <summary>
    /// Stops at the first command not answering ok; the failure message carries the game state and
    /// a screen dump.
    /// </summary>
    void Type(params string[] commands)
    {
        foreach (string command in commands)
            Assert.True(player_.Execute(command) == "ok", command + " failed in " + State + "; the screen:\n" + player_.Execute("screen"));
    }

    void Reach(Func<bool> condition, string what)
    {
        Assert.True(player_.RunUntil(condition, 60), what + " not reached in " + State + "; the screen:\n" + player_.Execute("screen"));
    }

    string Screen => player_.Execute("screen");

    /// <summary>A guest on his island, the ground ahead in sight.</summary>
    void Enter(params string[] start)
    {
        // After the start commands it waits for Log and 60 frames, then holds Mouse Y at -15 for
        // one frame and zeroes it, so the view tilts down once and stops turning.
        Type(start.Concat(new[] { "wait Log", "frames 60", "axis Mouse Y -15", "frames 1", "axis Mouse Y 0" }).ToArray());
    }

    static GameStateType? State => SingletonManager.TryGet(out GameState state) ? state.type : (GameStateType?)null;

    /// <summary>
    /// Counts mesh filters on layer 8 with a non-empty mesh; zero after logout shows the island's
    /// chunk meshes are gone or emptied.
    /// </summary>
    static int ChunkMeshes => ScreenReader.All<MeshFilter>().Count(f => f.gameObject.layer == 8 && f.sharedMesh != null && f.sharedMesh.vertexCount > 0);

    /// <summary>
    /// Read under a lock on the state object; every change with value 0 in any chunk of the hero's
    /// island counts as one dug block.
    /// </summary>
    int Dug(Character hero)
    {
        lock (backend_.State)
            return backend_.State.IslandOf(hero).Changes.Values.SelectMany(chunk => chunk.Values).Count(change => change.value == 0);
    }

    [Fact]
    public void Guest_EntersHisIsland_DigsABlock_LogsOutToTheMainMenu()
    {
        Type("wait Play", "click Play", "click Emerald", "wait Skip", "click Skip");
        Reach(() => State == GameStateType.PrivateIsland && ChunkMeshes > 0 && ScreenReader.FindClickable("UIMenuButton", out bool disabled) != null, "the private island");
        Character hero = backend_.State.Characters.Values.Single();
        Assert.Equal("1", hero.realmId);
        Assert.True(backend_.State.Users.Values.Single(u => u.userId == hero.userId).guest);

        Type("axis Mouse Y -30", "frames 1", "axis Mouse Y 0", "mouse 0 down");
        Reach(() => Dug(hero) > 0, "a dug block on the server");
        Type("mouse 0 up", "frames 30");
        // The count of dug blocks must equal the count of destroy_voxel and
        // destroy_voxel_and_drop_loot requests together.
        lock (backend_.State.Requests)
            Assert.Equal(Dug(hero), backend_.State.Requests.Count(r => r.EndsWith(" destroy_voxel") || r.EndsWith(" destroy_voxel_and_drop_loot")));

        Type("click UIMenuButton", "click Log out", "click Yes");
        Reach(() => State == GameStateType.MainMenu && ScreenReader.FindClickable("Play", out bool disabled) != null, "the main menu");
        Assert.Equal(0, ChunkMeshes);
    }

    [Fact]
    public void Guest_MovesSwapsCraftsAndDropsBySlotViews_ChoosesARecipeByName_ARefusedMoveChangesNothing_TheLibraryClosesByItsButton()
    {
        Enter("wait Play", "click Play", "click Emerald", "wait Skip", "click Skip");
        Type("key E", "drag p1 b3", "drag p0 b3");
        Assert.Contains("slot p0 \"Stone\" 32", Screen);
        Type("click craftButton", "drag b3 c0");
        Assert.Contains("slot r \"Planks\" 64", Screen);
        Type("drag r b5", "drag b0 r", "click RecipeLibraryButton", "click Torch");
        string screen = Screen;
        foreach (string line in new[] { "slot b5 \"Planks\" 64", "slot b0 \"Coal\" 8", "slot r empty", "slot 0,0 \"Coal\"", "slot 0,1 \"Stick\"" })
            Assert.Contains(line, screen);
        Type("click RecipeLibraryButton");
        Assert.DoesNotContain("UIRecipeLibraryWindow", Screen);

        Type("click backpackButton", "drag b0 out");
        PlayerInventory inventory = Inventory;
        // Joins p0's artikul, b0's count, b5's artikul and the number of loot items; the goal 3 0
        // 5 1 asks for an empty b0 and exactly one loot item, with artikuls 3 and 5 in p0 and b5.
        Func<string> kept = () =>
        {
            lock (backend_.State)
                return string.Join(" ", inventory.Slots.slots['p'][0].artikul, inventory.Slots.slots['b'][0].count, inventory.Slots.slots['b'][5].artikul, inventory.Loot.lootItems.Count);
        };
        Reach(() => ScreenReader.Scene().Contains("Loot") && kept() == "3 0 5 1", "the dropped coal lying as loot, the server's Stone p0, Coal b0, Planks b5, loot: " + kept());
    }

    [Fact]
    public void Guest_PutsCoalIntoAPlacedStorage_TakesItBackAfterARestart()
    {
        Enter("wait Play", "click Play", "click Emerald", "wait Skip", "click Skip");
        // The first click after Alpha4 places the storage, the second, 30 frames later, opens it,
        // so s2 can take the coal from b0.
        Type("key Alpha4", "mouse 0 down", "mouse 0 up", "frames 30", "mouse 0 down", "mouse 0 up", "drag b0 s2");
        Assert.Contains("slot s2 \"Coal\" 8", Screen);
        PlayerInventory inventory = Inventory;
        Reach(() => { lock (backend_.State) return inventory.Slots.slots['s'][2].count == 8; }, "the coal stored on the server");

        // The new player starts on the same run folder and keeps the saved session, so entering
        // needs only the Skip step.
        player_.Execute("quit");
        player_ = Start();
        Enter("wait Skip", "click Skip");
        Type("mouse 0 down", "mouse 0 up");
        Reach(() => ScreenReader.Screen().Contains("slot s2 \"Coal\" 8"), "the coal kept in the storage");
        Type("drag s2 b1");
        Assert.Contains("slot b1 \"Coal\" 8", Screen);
    }
}
