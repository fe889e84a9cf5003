/*
 * Tests the shared infrastructure one piece at a time: enum masks and parsing, dotted version
 * comparison, task queues driven by frames, service registration, frame events, unzipping, thread
 * slots and object pools. Each test that uses the singleton registry calls Boot first to get an
 * empty registry. It then registers the services it needs, starts their Init phase, drives the
 * work with Host.Frame or Pump, and disposes the registry at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TelnoFen;
using TelnoFen.Infrastructure;
using TelnoFen.Infrastructure.FileSystem;
using TelnoFen.Infrastructure.SingletonManagerCore;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static TestFrames;

public class InfrastructureTests
{
    /// <summary>
    /// A task that only records its start. It stays unfinished until the test calls Complete, so a
    /// queue has to wait on it.
    /// </summary>
    class LaterTask : ProgressableTask
    {
        public bool started;
        public override void Start() => started = true;
    }

    /// <summary>
    /// Boots the host over fixed temporary resource and run folders. It then replaces any registry
    /// a previous test left behind with a new one named "test".
    /// </summary>
    static void Boot()
    {
        string root = Path.Combine(Path.GetTempPath(), "infra-core-tests");
        Host.Boot(Path.Combine(root, "res"), Path.Combine(root, "run"));
        SingletonManager.Dispose();
        SingletonManager.Init("test");
    }

    [Fact]
    public void EnumUtils_GameStateMasks_AndParseWithDefault()
    {
        // Contains tells whether the second state's flags lie inside the first state's mask. The
        // first three pairs are inside their masks and the last two are not.
        Assert.True(EnumUtils.Contains(GameStateType.UseVoxels, GameStateType.PrivateIsland));
        Assert.True(EnumUtils.Contains(GameStateType.UsePVPManager, GameStateType.InitSession));
        Assert.True(EnumUtils.Contains(GameStateType.Enter, GameStateType.NoData));
        Assert.False(EnumUtils.Contains(GameStateType.UsePlayer, GameStateType.MainMenu));
        Assert.False(EnumUtils.Contains(GameStateType.Enter, GameStateType.LoadSession));

        Assert.True(EnumUtils.TryParse("CommonIsland", out GameStateType state, GameStateType.LoadSession));
        Assert.Equal(GameStateType.CommonIsland, state);
        // "Island" names no member, so TryParse returns false and writes the given default,
        // LoadSession, into state.
        Assert.False(EnumUtils.TryParse("Island", out state, GameStateType.LoadSession));
        Assert.Equal(GameStateType.LoadSession, state);
    }

    [Fact]
    public void VersionUtil_ComparesDottedNumbers()
    {
        // The parts are compared as numbers, not as text, so 10 beats 9. The trailing newline does
        // not stop the comparison.
        Assert.True(VersionUtil.Compare("1.10.0\n", "1.9"));
        // Equal versions count as true, and a missing part counts the same as 0. So "1.2" is at
        // least "1.2.1" only if 0 ≥ 1, which is false.
        Assert.True(VersionUtil.Compare("1.2", "1.2.0"));
        Assert.False(VersionUtil.Compare("1.2", "1.2.1"));
    }

    [Fact]
    public void UnityThreadQueue_PumpedByFrames_RunsEachTaskAfterThePreviousCompletes()
    {
        Boot();
        AddEvents();
        var manager = SingletonManager.Add<QueueManager>(false);
        SingletonManager.InitiatePhase(SingletonPhase.Init);

        var order = new List<string>();
        var later = new LaterTask();
        // The first queue runs "a", starts the task, and then holds "b" until the task completes.
        TaskQueue queue = manager.AddUnityThreadQueue();
        manager.AddTask(() => order.Add("a"), queue);
        manager.AddTask(later, queue);
        manager.AddTask(() => order.Add("b"), queue);
        TaskQueue stepwise = manager.AddUnityThreadQueue();
        // With allowSync off this queue runs one task per frame: "c" in the first frame and "d" in
        // the second.
        stepwise.allowSync = false;
        manager.AddTask(() => order.Add("c"), stepwise);
        manager.AddTask(() => order.Add("d"), stepwise);
        // Adding a task runs nothing; the work starts only on a frame.
        Assert.Empty(order);

        // One frame runs "a" and starts the task on the first queue, and runs "c" on the second.
        // "b" waits behind the unfinished task.
        Host.Frame();
        Assert.Equal(new[] { "a", "c" }, order);
        Assert.True(later.started);
        Host.Frame();
        Assert.Equal(new[] { "a", "c", "d" }, order);

        // The task is completed from another thread. "b" still runs only on the next frame.
        var worker = new Thread(later.Complete);
        worker.Start();
        worker.Join();
        Host.Frame();
        Assert.Equal(new[] { "a", "c", "d", "b" }, order);
        SingletonManager.Dispose();
    }

    [Fact]
    public void SingleGameState_RegistersItsServices_AndRunsTheirInit()
    {
        Boot();
        SingleGameState.Init();

        var queue = SingletonManager.Get<QueueManager>();
        // Init registers one conductor under both UnityEventRuntimeConductor and UnityEvent, so
        // both lookups return the same instance.
        Assert.Same(SingletonManager.Get<UnityEventRuntimeConductor>(), SingletonManager.Get<UnityEvent>());
        Assert.True(SingletonManager.Contains<TelnoFen.Infrastructure.FileSystem.FilesManager>());
        Assert.True(SingletonManager.Contains<TelnoFen.MagicCraft.Content.ContentManager>());
        bool ran = false;
        // The task runs on the next frame, which shows that the queue manager's Init ran inside
        // SingleGameState.Init.
        queue.AddTask(() => ran = true, queue.AddUnityThreadQueue());
        Host.Frame();
        Assert.True(ran);
        SingletonManager.Dispose();
    }

    [Fact]
    public void UnityEvent_RaisesOnSnapshot_IgnoresDuplicates_ReportsResize()
    {
        Boot();
        var events = SingletonManager.Add<UnityEventRuntimeConductor>(false);
        SingletonManager.InitiatePhase(SingletonPhase.Init);
        int first = 0, second = 0, resized = 0;
        Action secondHandler = () => second++;
        Action firstHandler = null;
        // The handler removes itself and adds secondHandler while Update is being raised.
        firstHandler = () =>
        {
            first++;
            events.Unsubscribe(UnityEventType.Update, firstHandler);
            events.Subscribe(UnityEventType.Update, secondHandler);
        };
        events.Subscribe(UnityEventType.Update, firstHandler);
        // The second Subscribe of the same handler is ignored, so first counts 1 and not 2 after a
        // frame.
        events.Subscribe(UnityEventType.Update, firstHandler);
        events.Subscribe(UnityEventType.ScreenResize, () => resized++);

        // Handlers are taken from a snapshot made before the raise. secondHandler, added during
        // this frame, runs only from the next frame on.
        Host.Frame();
        Assert.Equal((1, 0), (first, second));
        // Changing the resolution raises ScreenResize on the following frame.
        Screen.SetResolution(800, 600, false);
        Host.Frame();
        Assert.Equal((1, 1, 1), (first, second, resized));
        SingletonManager.Dispose();
    }

    [Fact]
    public void PermanentUnityEvent_OutlivesSceneLoad_StateEventsStop()
    {
        Boot();
        var state = SingletonManager.Add<UnityEventRuntimeConductor>(false);
        // Registered with true, so it survives the scene load below. The conductor, registered
        // with false, stops raising events.
        var permanent = SingletonManager.Add<PermanentUnityEvent>(true);
        SingletonManager.InitiatePhase(SingletonPhase.Init);
        int stateFrames = 0, permanentFrames = 0;
        state.Subscribe(UnityEventType.Update, () => stateFrames++);
        permanent.Subscribe(UnityEventType.Update, () => permanentFrames++);

        SceneManager.LoadSceneAsync("Empty");
        Host.Frames(3);

        // Over three frames the state conductor raised Update once, before the load took effect,
        // and the permanent one raised it every frame.
        Assert.Equal((1, 3), (stateFrames, permanentFrames));
        SingletonManager.Dispose();
    }

    [Fact]
    public void UnzipTask_AfterAFailedExtraction_ExtractsAgain()
    {
        Boot();
        AddEvents();
        SingletonManager.InitiatePhase(SingletonPhase.Init);
        // The zip is built in memory with one stored entry. With NoCompression, "hill" sits in the
        // archive bytes exactly as written.
        var archive = new MemoryStream();
        using (var zip = new System.IO.Compression.ZipArchive(archive, System.IO.Compression.ZipArchiveMode.Create, true))
        using (var entry = new StreamWriter(zip.CreateEntry("map.txt", System.IO.Compression.CompressionLevel.NoCompression).Open()))
            entry.Write("hill");
        byte[] damaged = archive.ToArray();
        // Replaces the first byte of the stored text, which leaves the entry's data different from
        // what the archive records for it.
        damaged[damaged.AsSpan().IndexOf("hill"u8)] = (byte)'m';
        var holder = new FileHolder { loadedBytes = damaged };
        new HttpLoadFileTask(holder, "http://127.0.0.1/maps.zip", FileType.Bytes, false, null);
        bool done = false;
        var failed = new UnzipTask("a", holder);
        // The destination is cleared first, so files left by an earlier run cannot make the
        // extraction look finished.
        IOUtils.DeleteDirectory(failed.Destination);
        failed.Error += (s, e) => done = true;
        failed.Start();
        Assert.True(Pump(() => done, 5000), "no error");

        // A second task with the same id "a", given the intact archive, extracts fully even though
        // the first attempt failed.
        holder.loadedBytes = archive.ToArray();
        var whole = new UnzipTask("a", holder);
        whole.Start();
        Assert.True(Pump(() => whole.Progress == 1, 5000));
        Assert.Equal("hill", File.ReadAllText(Path.Combine(whole.Destination, "map.txt")));
        SingletonManager.Dispose();
    }

    [Fact]
    public void ThreadManager_BoundsSlots_RunsOnAnotherThread_InProgressUntilDone()
    {
        var threads = new ThreadManager();
        int reserved = 0;
        // Reserves until TryReserve refuses, which happens after exactly TotalCount slots.
        while (threads.TryReserve(out ThreadHolder holder))
        {
            reserved++;
        }
        Assert.Equal(threads.TotalCount, reserved);
        // With the second argument true, a slot is handed out even though none are free.
        Assert.True(threads.TryReserve(out ThreadHolder forced, true));

        var gate = new ManualResetEventSlim();
        int threadId = 0;
        // The body records its thread id and blocks on the gate, so InProgress can be checked
        // while it runs.
        threads.Start(forced, () => { threadId = Environment.CurrentManagedThreadId; gate.Wait(); }, true, "test");
        Assert.True(threads.InProgress);
        gate.Set();
        // InProgress clears once the body returns, which waits for gate.Set. The assertion then
        // shows the body ran on a thread other than the test's.
        Assert.True(SpinWait.SpinUntil(() => !threads.InProgress, 5000));
        Assert.NotEqual(Environment.CurrentManagedThreadId, threadId);

        // ReleaseAll frees every reserved slot, so a normal reservation succeeds again.
        threads.ReleaseAll();
        Assert.True(threads.TryReserve(out ThreadHolder again));
    }

    [Fact]
    public void ObjectPoolClearAll_EmptiesThreadObjectPools()
    {
        var pool = new ThreadObjectPool<List<int>>();
        var item = pool.Get();
        pool.Release(item);
        // A released item is handed back by the next Get.
        Assert.Same(item, pool.Get());
        pool.Release(item);

        // ClearAll drops the pooled items of this pool too, so the next Get builds a new list.
        ObjectPool.ClearAll();

        Assert.NotSame(item, pool.Get());
    }
}
