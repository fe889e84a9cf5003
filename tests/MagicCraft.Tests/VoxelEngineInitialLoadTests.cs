/*
 * Saves a map with one stone, reloads it into a fresh world, and runs LoadInitialChunksTask until
 * its Completed event fires. The test then checks how far chunks at different distances from the
 * world corner got.
 */
using TelnoFen.VoxelEngine;
using TelnoFen.VoxelEngine.MapFile;
using Xunit;
using static TestFrames;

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
        AddEvents().Init();
        SingletonManager.Add(new VoxelEnviroment(), false);
        manager.Settings.mapFile = new VoxelMapFile(bytes, false);
        var task = new LoadInitialChunksTask();
        bool completed = false;
        task.Completed += (s, e) => completed = true;
        task.Start();

        Assert.True(Pump(() => completed, 20000));
        Assert.Equal(1f, task.Progress);
        Assert.Equal(VoxelChunkState.Rendered, manager.GetChunk(1, 0, 1).State);
        Assert.Equal(VoxelChunkState.Rendered, manager.GetChunk(0, 0, 0).State);
        // Farther from the corner, chunk (2,0,2) only reaches LightFound and chunk (3,0,0) is left
        // untouched.
        Assert.Equal(VoxelChunkState.LightFound, manager.GetChunk(2, 0, 2).State);
        Assert.Equal(VoxelChunkState.Null, manager.GetChunk(3, 0, 0).State);
        Assert.Equal(6, Quads(manager.GetChunk(1, 0, 1)));
        Assert.Empty(manager.Renderer.renderers);
    }
}
