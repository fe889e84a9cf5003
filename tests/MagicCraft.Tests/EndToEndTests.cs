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
    readonly PlayerDriver player_;

    public EndToEndTests()
    {
        ServerConfig.AUTH_BASE_URL = ServerConfig.DEPLOY_BASE_URL = "127.0.0.1:" + backend_.Port;
        string run = Path.Combine(Path.GetTempPath(), "end-to-end-tests", Guid.NewGuid().ToString("N"));
        player_ = PlayerDriver.Start(Path.Combine(AppContext.BaseDirectory, "Resources"), run, new string[0]);
    }

    public void Dispose()
    {
        player_.Execute("quit");
        backend_.Stop();
    }

    void Type(params string[] commands)
    {
        foreach (string command in commands)
            Assert.True(player_.Execute(command) == "ok", command + " failed in " + State + "; the screen:\n" + player_.Execute("screen"));
    }

    void Reach(Func<bool> condition, string what)
    {
        Assert.True(player_.RunUntil(condition, 60), what + " not reached in " + State + "; the screen:\n" + player_.Execute("screen"));
    }

    static GameStateType? State => SingletonManager.TryGet(out GameState state) ? state.type : (GameStateType?)null;

    static int ChunkMeshes => ScreenReader.All<MeshFilter>().Count(f => f.gameObject.layer == 8 && f.sharedMesh != null && f.sharedMesh.vertexCount > 0);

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
        lock (backend_.State.Requests)
            Assert.Equal(Dug(hero), backend_.State.Requests.Count(r => r.EndsWith(" destroy_voxel") || r.EndsWith(" destroy_voxel_and_drop_loot")));

        Type("click UIMenuButton", "click Log out", "click Yes");
        Reach(() => State == GameStateType.MainMenu && ScreenReader.FindClickable("Play", out bool disabled) != null, "the main menu");
        Assert.Equal(0, ChunkMeshes);
    }
}
