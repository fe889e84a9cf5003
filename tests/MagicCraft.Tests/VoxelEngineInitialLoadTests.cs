using System.Diagnostics;
using System.Threading;
using TelnoFen.Infrastructure;
using TelnoFen.VoxelEngine;
using TelnoFen.VoxelEngine.MapFile;
using UnityEngine;
using Xunit;

public partial class VoxelEngineTests
{
    [Fact]
    public void InitialLoad_AtTheWorldCorner_RendersTheCentreAndEnds()
    {
        var manager = World();
        VoxelChunk chunk = manager.GetChunk(1, 0, 1);
        chunk.Init(false);
        chunk.SetVoxel(VoxelMath.KeyToIndexHex(3, 3, 3), Stone, false, false);
        byte[] bytes = Save(manager);

        manager = World();
        var conductor = new UnityEventRuntimeConductor();
        SingletonManager.Add(conductor, false);
        SingletonManager.Add<UnityEvent>(conductor, false);
        conductor.Init();
        SingletonManager.Add(new VoxelEnviroment(), false);
        manager.Settings.mapFile = new VoxelMapFile(bytes, false);
        var task = new LoadInitialChunksTask();
        bool completed = false;
        task.Completed += (s, e) => completed = true;
        task.Start();
        var clock = Stopwatch.StartNew();
        while (!completed && clock.ElapsedMilliseconds < 20000)
        {
            Host.Frame();
            Thread.Sleep(1);
        }

        Assert.True(completed);
        Assert.Equal(1f, task.Progress);
        Assert.Equal(VoxelChunkState.Rendered, manager.GetChunk(1, 0, 1).State);
        Assert.Equal(VoxelChunkState.Rendered, manager.GetChunk(0, 0, 0).State);
        Assert.Equal(VoxelChunkState.LightFound, manager.GetChunk(2, 0, 2).State);
        Assert.Equal(VoxelChunkState.Null, manager.GetChunk(3, 0, 0).State);
        Assert.Equal(6, Quads(manager.GetChunk(1, 0, 1)));
        Assert.Empty(manager.Renderer.renderers);
    }
}
