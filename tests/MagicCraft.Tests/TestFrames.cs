using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BackendStandIn;
using MagicCraft.GameStates;
using TelnoFen;
using TelnoFen.Infrastructure;
using TelnoFen.Infrastructure.SingletonManagerCore;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.GameStates;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the stand-in engine's frames until a condition holds or the time is up; starts and stops the
/// game as the tests play it, and the small look-ups they share.
/// </summary>
static class TestFrames
{
    public static bool Pump(Func<bool> until, int milliseconds = 30000)
    {
        var watch = Stopwatch.StartNew();
        while (!until())
        {
            if (watch.ElapsedMilliseconds > milliseconds)
                return false;
            Host.Frame();
            Thread.Sleep(1);
        }
        return true;
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
        {
            Host.Frame();
            Thread.Sleep(1);
        }
    }

    /// <summary>The Unity events conductor, registered also as UnityEvent (not yet initialised).</summary>
    internal static UnityEventRuntimeConductor AddEvents()
    {
        var conductor = new UnityEventRuntimeConductor();
        SingletonManager.Add(conductor, false);
        SingletonManager.Add<UnityEvent>(conductor, false);
        return conductor;
    }

    /// <summary>
    /// The game started by its Executer (which runs at the next frame) against the backend, with the
    /// saved session (null: none saved).
    /// </summary>
    internal static void Launch(Backend backend, string run, PersistanceUserData saved)
    {
        Host.Boot(Path.Combine(AppContext.BaseDirectory, "Resources"), run);
        Host.Language = SystemLanguage.English;
        ServerConfig.AUTH_BASE_URL = ServerConfig.DEPLOY_BASE_URL = "127.0.0.1:" + backend.Port;
        SingletonManager.Dispose();
        RuntimePersistanceManager.Init();
        if (saved != null)
            PersistanceManager.Save(saved);
        new GameObject("Executer").AddComponent<Executer>();
    }

    /// <summary>The game's threads stopped (waited for up to 5 s) and its services disposed.</summary>
    internal static void StopGame()
    {
        SingletonManager.InitiatePhase(SingletonPhase.ThreadStop);
        Pump(() => !SingletonManager.TryGet(out ThreadManager threads) || !threads.InProgress, 5000);
        SingletonManager.Dispose();
    }

    internal static PersistanceUserData Saved(User user, string sid, string realmId, string persId) => new PersistanceUserData
    {
        login = user.email, password = user.passwd, userId = user.userId.ToString(), sesstionId = sid,
        realmId = realmId, persId = persId, remember = true, guestUser = user.guest,
    };

    /// <summary>As at a new start: the content check, which only ever sets it, has not run yet.</summary>
    internal static void NotObsolete() => typeof(ContentManager).GetProperty(nameof(ContentManager.Obsolete)).SetValue(null, false);

    /// <summary>The POSTs of the command the backend has had.</summary>
    internal static int Requests(Backend backend, string command)
    {
        lock (backend.State.Requests)
            return backend.State.Requests.Count(r => r.StartsWith("POST ") && r.EndsWith(" " + command));
    }

    internal static GameState State => SingletonManager.TryGet(out GameState state) ? state : null;

    internal static void Reach(GameStateType type) => Assert.True(Pump(() => State?.type == type), "state " + type + " not reached, in " + State?.type + string.Join("\n", Host.Errors));

    internal static T Get<T>() where T : Singleton => SingletonManager.TryGet(out T found) ? found : null;

    /// <summary>Also the inactive ones.</summary>
    internal static T[] All<T>() where T : Component => Host.Roots.SelectMany(root => root.GetComponentsInChildren<T>(true)).ToArray();

    internal static T Visible<T>() where T : Component =>
        Host.Roots.SelectMany(r => r.GetComponentsInChildren<T>()).FirstOrDefault(c => c.gameObject.activeInHierarchy);

    internal static void Drag(InventoryUISlot from, Component to)
    {
        from.SendMessage("OnDragStart");
        to.SendMessage("OnDrop", from.gameObject);
    }
}
