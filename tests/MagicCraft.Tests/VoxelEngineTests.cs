using System;
using System.IO;
using System.Linq;
using TelnoFen;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.MeshParser;
using TelnoFen.VoxelEngine;
using TelnoFen.VoxelEngine.Lighting;
using TelnoFen.VoxelEngine.MapFile;
using UnityEngine;
using Xunit;

public partial class VoxelEngineTests : IDisposable
{
    /// <summary>
    /// World() sizes the data and builder arrays at 4, so block ids up to 3 have a slot.
    /// </summary>
    const ushort Stone = 1, Glass = 2, Plant = 3;
    /// <summary>
    /// All voxel tests share these resource and run folders under the temp path.
    /// </summary>
    static readonly string root_ = Path.Combine(Path.GetTempPath(), "voxel-core-tests");
    // World() drops the content's client settings (clouds at their own height); others get them back.
    readonly ClientSettingsEntries contentSettings_ = ContentMap.ClientSettings;

    public void Dispose() => ContentMap.ClientSettings = contentSettings_;

    // A fresh registered world (chunk layers: levels) with stone, glass and a plant block.
    static VoxelManager World(int levels = 1)
    {
        Host.Boot(Path.Combine(root_, "res"), Path.Combine(root_, "run"));
        // The singleton set and the object pools are cleared, so nothing from an earlier world
        // remains.
        SingletonManager.Dispose();
        SingletonManager.Init("voxel");
        ObjectPool.ClearAll();
        ContentMap.ClientSettings = null;
        SingletonManager.Add<ThreadManager>(false);
        var manager = new VoxelManager();
        SingletonManager.Add(manager, false);
        manager.Init();
        var s = manager.Settings;
        s.LevelSizeY = levels;
        s.useLight = true;
        s.defaultVoxelData = new VoxelData();
        // Every side of the default voxel gets the same UV.
        foreach (byte side in BoxSide.sides) s.defaultVoxelData.TexUVs[side] = new TextureUV(new Vector2(0.5f, 0.25f), 0);
        s.dataMap = new VoxelData[4];
        s.meshBuilders = new MeshBuilder[4];
        // Stone and glass share one BoxBuilder, while the plant gets a CrossBuilder.
        s.defaultMeshBuilders = new BoxBuilder(s.uvSize);
        s.GetVoxelData(Stone, false);
        s.GetVoxelData(Glass, true);
        s.GetVoxelData(Plant, true);
        s.AddBuilder(Stone, s.defaultMeshBuilders);
        s.AddBuilder(Glass, s.defaultMeshBuilders);
        s.AddBuilder(Plant, new CrossBuilder(s.uvSize));
        return manager;
    }

    /// <summary>
    /// Packs local coordinates into a chunk index: x in bits 0-3, y in bits 4-7, z in bits 8-11.
    /// For example, (1,2,3) gives 1 + 32 + 768 = 801.
    /// </summary>
    static int I(int x, int y, int z) => VoxelMath.KeyToIndexHex(x, y, z);

    static VoxelWrap At(VoxelChunk chunk, int x, int y, int z)
    {
        // A fresh wrap for each look-up.
        var wrap = new VoxelWrap();
        chunk.GetVoxelAt(wrap, x, y, z);
        return wrap;
    }

    // The render step as the mesh queue runs it, then the main thread's flush.
    static void Render(VoxelManager manager, VoxelChunk chunk)
    {
        var task = new RenderChunkTask();
        task.Assign(chunk);
        // CollectData must succeed before Start. ReleaseData hands the chunk back, and
        // TryFlushMesh then applies the mesh on this thread.
        Assert.True(task.CollectData());
        task.Start();
        task.ReleaseData();
        manager.Renderer.TryFlushMesh();
    }

    static void Load(VoxelChunk chunk)
    {
        // The same steps without a flush. The chunk's data is read from Settings.mapFile.
        var task = new LoadChunkTask();
        task.Assign(chunk);
        task.CollectData();
        task.Start();
        task.ReleaseData();
    }

    static (ushort, byte, byte) Record(VoxelChunk chunk, int index)
    {
        // Gives the (value, rotation, r) of one voxel, so whole chunks can be compared.
        VoxelKey key = VoxelMath.IndexToKeyHex(index);
        VoxelWrap wrap = At(chunk, key.x, key.y, key.z);
        return (wrap.Value, wrap.Rotation, wrap.r);
    }

    /// <summary>
    /// Four vertices make one quad, summed over all views. A chunk without views counts as 0.
    /// </summary>
    static int Quads(VoxelChunk chunk) => chunk.views == null ? 0 : chunk.views.Sum(v => v.Mesh.vertexCount) / 4;

    static byte[] Save(VoxelManager manager)
    {
        // The newest file with the map extension under SavedMaps is taken, and a .vmf file of the
        // same name must sit beside it.
        VoxelMapFile.SaveCurrentMap();
        string dir = Path.Combine(Application.dataPath.Replace("Assets", ""), "SavedMaps");
        string file = Directory.GetFiles(dir, "*" + MapFileTask.EXTENSION).OrderBy(File.GetLastWriteTimeUtc).Last();
        Assert.True(File.Exists(Path.ChangeExtension(file, ".vmf")));
        return File.ReadAllBytes(file);
    }

    [Fact]
    public void MapMadeByCode_StreamsThroughTheQueueChain_LitAndMeshed()
    {
        var manager = World();
        VoxelChunk chunk = manager.GetChunk(1, 0, 1);
        chunk.Init(false);
        chunk.SetVoxel(I(4, 5, 4), Stone, false, false);
        chunk.SetVoxel(I(5, 5, 4), Stone, false, false);
        chunk.SetVoxel(I(10, 8, 10), Plant, false, false);
        // The first world only builds and saves the map; the second world reads it.
        byte[] bytes = Save(manager);

        manager = World();
        manager.Settings.AddLightSource(Plant, "#FF8000");
        manager.Settings.mapFile = new VoxelMapFile(bytes, false);
        var load = new VoxelEnviromentTaskQueue<LoadChunkTask>();
        var findLight = new VoxelEnviromentTaskQueue<FindLightTask>();
        var spreadLight = new VoxelEnviromentTaskQueue<SpreadLightTask>();
        var mesh = new VoxelEnviromentTaskQueue<RenderChunkTask>();
        // The queues are set up from last to first so that each can be handed its successor: load,
        // then findLight, then spreadLight, then mesh.
        mesh.SetUp(4096, 8192, true, null);
        spreadLight.SetUp(512, 1024, true, mesh);
        findLight.SetUp(8, 16, false, spreadLight);
        load.SetUp(1, 2, false, findLight);
        chunk = manager.GetChunk(1, 0, 1);
        // Marks the chunk visible through its private field.
        typeof(VoxelChunk).GetField("visible", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(chunk, true);
        Assert.True(load.TryAdd(chunk, true, false));
        load.TryStart();
        Assert.Equal(1, spreadLight.Count);
        // After one load, the chunk stops at ReadyToSpreadLight. Its neighbours are loaded next,
        // before the spread runs.
        Assert.Equal(VoxelChunkState.ReadyToSpreadLight, chunk.State);
        foreach (VoxelKey offset in VoxelKey.Neighbours)
        {
            Assert.True(load.TryAdd(manager.GetChunk(chunk.ChunkKey + offset), true, false));
            load.TryStart();
        }
        spreadLight.TryStart();
        Assert.Equal(VoxelChunkState.ReadyToFlushMesh, chunk.State);
        manager.Renderer.TryFlushMesh();

        Assert.Equal(VoxelChunkState.Rendered, chunk.State);
        Assert.Empty(manager.Renderer.renderers);
        Assert.Equal(Stone, At(chunk, 5, 5, 4).Value);
        // Two touching stones show 12 - 2 = 10 faces, and the plant's cross adds 4.
        Assert.Equal(10 + 4, Quads(chunk));
        // Next to the plant, r is 14 * 17 = 238, g is 6 * 17 = 102 and b is 0.
        Assert.Equal((14 * 17, 6 * 17, 0), (At(chunk, 11, 8, 10).r, At(chunk, 11, 8, 10).g, At(chunk, 11, 8, 10).b));
        Assert.True(At(chunk, 4, 6, 4).LightDay);
        Assert.False(At(chunk, 4, 4, 4).LightDay);
        // Below the stones there is no daylight, yet alpha is 238.
        Assert.Equal(14 * 17, At(chunk, 4, 4, 4).a);
        Color32[] colors = chunk.views[0].Mesh.colors32;
        Assert.Contains(colors, c => c.r == 255);
        Assert.Contains(colors, c => c.r < 255 && c.r > 200);
        // Chunk (1,0,1) sits at (16,0,16), 16 units per chunk.
        Assert.Equal(new Vector3(16, 0, 16), chunk.views[0].GameObject.transform.position);
    }

    // Records how deep in the stack each run of it is.
    class DepthTask : VoxelChunkTask
    {
        public static readonly System.Collections.Generic.List<int> depths = new System.Collections.Generic.List<int>();
        /// <summary>
        /// Records the stack frame count at the moment Perform runs.
        /// </summary>
        protected override void Perform() => depths.Add(new System.Diagnostics.StackTrace().FrameCount);
    }

    static bool Visible(VoxelChunk chunk) =>
        (bool)typeof(VoxelChunk).GetField("visible", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(chunk);

    [Fact]
    public void ForegroundQueue_RunsEveryChunk_AtOneStackDepth()
    {
        var manager = World();
        var queue = new VoxelEnviromentTaskQueue<DepthTask>();
        queue.SetUp(VoxelChunkState.Null, VoxelChunkState.ReadyToLoad, false, null);
        for (int i = 0; i < 300; i++) Assert.True(queue.TryAdd(manager.map[i], true, false));
        DepthTask.depths.Clear();
        queue.TryStart();
        Assert.Equal(300, DepthTask.depths.Count);
        // All 300 chunks run within one TryStart, none deeper than the first. So the queue loops
        // over its chunks rather than recursing.
        Assert.Equal(DepthTask.depths[0], DepthTask.depths.Max());
    }

    [Fact]
    public void PrerenderedOnlySyncRuntime_TimerSetsTheChunksInView()
    {
        var manager = World();
        TestFrames.AddEvents().Init();
        // Prerendered-only mode with sync loading. The runtime's private Start is invoked by
        // reflection to start its timer.
        SingletonManager.Add(new VoxelEnviroment { prerenderedOnlyMode = true, loadSyncMode = true }, false);
        var runtime = new VoxelEnviromentRuntime { visibilityRange = 40 };
        SingletonManager.Add(runtime, false);
        runtime.Init();
        typeof(VoxelEnviromentRuntime).GetMethod("Start", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(runtime, null);

        // SpinUntil, not Pump: the test waits on the timer without stepping frames. With range 40,
        // chunk (1,0,1) becomes visible and (3,0,3) does not.
        Assert.True(System.Threading.SpinWait.SpinUntil(() => Visible(manager.GetChunk(1, 0, 1)), 5000));
        Assert.False(Visible(manager.GetChunk(3, 0, 3)));
        runtime.Dispose();
    }

    [Fact]
    public void SaveThenLoad_KeepsEveryVoxel_OfLoadedAndOfUnloadedEditedChunks()
    {
        // Two layers, so chunk y = 1 exists.
        var manager = World(2);
        // The fixed seed 5 makes the edits the same on every run.
        var random = new System.Random(5);
        VoxelChunk loaded = manager.GetChunk(3, 1, 7);
        loaded.Init(false);
        for (int i = 0; i < 4096; i++)
        {
            // About a third of the 4096 voxels get an id from 1 to 699 and a rotation from 0 to
            // 23.
            if (random.Next(3) == 0) loaded.SetVoxel(i, (ushort)random.Next(1, 700), false, false, (byte)random.Next(24));
        }
        At(loaded, 2, 2, 2).r = 200;
        var expected = Enumerable.Range(0, 4096).Select(i => Record(loaded, i)).ToArray();
        VoxelChunk unloaded = manager.GetChunk(15, 0, 0);
        // Edited without Init: the chunk has no map, yet the edit must still reach the file.
        unloaded.SetVoxel(I(15, 15, 15), Glass, true, false, 3);
        Assert.False(unloaded.HasMap);
        byte[] bytes = Save(manager);

        manager = World(2);
        manager.Settings.mapFile = new VoxelMapFile(bytes, false);
        VoxelChunk copy = manager.GetChunk(3, 1, 7);
        Load(copy);
        Load(manager.GetChunk(15, 0, 0));
        Assert.Equal(expected, Enumerable.Range(0, 4096).Select(i => Record(copy, i)));
        VoxelWrap wrap = At(manager.GetChunk(15, 0, 0), 15, 15, 15);
        Assert.Equal((Glass, (byte)3), (wrap.Value, wrap.Rotation));
        var headers = new MapFileDeserializeTask(new MemoryStream(bytes), true);
        headers.Start();
        // Only the two edited chunks get a header among the 4096 slots.
        Assert.Equal(2, Enumerable.Range(0, 4096).Count(i => headers.ChunksHeaders[i] != null));
    }

    [Fact]
    public void ChunkOfASecondMap_IsReadFromThatMap()
    {
        var manager = World();
        foreach (VoxelChunk c in new[] { manager.GetChunk(0, 0, 0), manager.GetChunk(1, 0, 1) })
        {
            c.Init(false);
            c.SetVoxel(I(3, 3, 3), Stone, false, false);
        }
        byte[] first = Save(manager);
        manager = World();
        manager.GetChunk(1, 0, 1).Init(false);
        manager.GetChunk(1, 0, 1).SetVoxel(I(5, 5, 5), Glass, false, false);
        byte[] second = Save(manager);

        manager = World();
        // A chunk is read from whichever map file is set when it loads. So (1,0,1) gets glass from
        // the second map and nothing at (3,3,3) from the first.
        manager.Settings.mapFile = new VoxelMapFile(first, false);
        Load(manager.GetChunk(0, 0, 0));
        manager.Settings.mapFile = new VoxelMapFile(second, false);
        VoxelChunk chunk = manager.GetChunk(1, 0, 1);
        Load(chunk);
        Assert.Equal((Glass, (ushort)0), (At(chunk, 5, 5, 5).Value, At(chunk, 3, 3, 3).Value));
    }

    [Fact]
    public void EditOnChunkBorder_RemeshesTheNeighbour_AndKeepsTheEdit()
    {
        var manager = World();
        VoxelChunk left = manager.GetChunk(0, 0, 0), right = manager.GetChunk(1, 0, 0);
        left.Init(false);
        right.Init(false);
        left.SetVoxel(I(15, 0, 0), Stone, false, false);
        left.SetVoxel(I(0, 0, 0), Stone, false, false);
        right.SetVoxel(I(0, 0, 0), Stone, false, false);
        right.SetVoxel(I(0, 1, 0), Plant, false, false);
        Render(manager, left);
        Render(manager, right);
        // Right's corner stone hides one face against left's stone at x 15, so it shows 5 faces,
        // and the plant adds 4.
        Assert.Equal(5 + 4, Quads(right));

        left.SetVoxel(I(15, 0, 0), 0, true, true);
        left.SetVoxel(I(0, 0, 0), 0, true, true);
        right.SetVoxel(I(0, 0, 0), 0, true, true);
        Assert.Equal(VoxelChunkState.ReadyToUpdate, right.State);
        Assert.True(right.neighbourHasDif);
        // With its stone cleared, the plant above is removed too, and the removal is noted in the
        // dif.
        Assert.Equal((ushort)0, At(right, 0, 1, 0).Value);
        Assert.Equal((ushort?)0, right.dif[I(0, 1, 0)].value);
        // Daylight is recomputed at the cleared corner, global (16,0,0).
        new LightWorker().RecomputeDay(new VoxelKey(16, 0, 0), I(0, 0, 0));
        Render(manager, right);
        Assert.Equal(0, Quads(right));
        Assert.Null(right.views);

        right.SetVoxel(I(0, 0, 0), Stone, true, true);
        // A null value changes only the rotation, here to 7.
        right.SetVoxel(I(0, 0, 0), null, true, true, 7);
        right.DisposeMap();
        right.UpdateState(VoxelChunkState.Null);
        var empty = new MemoryStream();
        var writer = new BinaryWriter(empty);
        writer.Write(MapFileTask.MAGIC);
        writer.Write(MapFileTask.VERSION);
        writer.Write(0);
        manager.Settings.mapFile = new VoxelMapFile(empty.ToArray(), false);
        // The map is dropped and reloaded from a file that holds only magic, version and a zero
        // count. The stone with rotation 7 still comes back after the load.
        Load(right);
        Assert.Equal((Stone, (byte)7), (At(right, 0, 0, 0).Value, At(right, 0, 0, 0).Rotation));
        Assert.Equal(VoxelChunkState.Loaded, right.State);
        Render(manager, right);
        Assert.Equal(6, Quads(right));
        // A point just past x = 16, asked of left, resolves to the voxel in right.
        VoxelEventArgs hit = left.GetClosestVoxelToWorldPosition(new Vector3(16f, 0.5f, 0.5f), true);
        Assert.Equal(new VoxelKey(16, 0, 0), hit.GlobalKey);
        Assert.Same(right, hit.Voxel.parent);
    }

    [Fact]
    public void RunLengthRuns_IndexPacking_AndRotations()
    {
        var manager = World();
        VoxelChunk chunk = manager.GetChunk(2, 0, 2);
        chunk.Init(false);
        var stream = new MemoryStream();
        // A chunk with nothing to write serialises to 0 bytes.
        Assert.Equal(0, MapFileTask.Serialize(MapFileTask.GetVoxelRotation, 1, chunk, new BinaryWriter(stream)));
        Assert.Equal(0, stream.Length);
        for (int i = 0; i < 3; i++) chunk.SetVoxel(i, null, false, false, 5);
        Assert.Equal(6, MapFileTask.GetLength(MapFileTask.GetVoxelRotation, 1, chunk));
        // Three voxels with rotation 5 take exactly 6 bytes, the same count GetLength predicts.
        Assert.Equal(6, MapFileTask.Serialize(MapFileTask.GetVoxelRotation, 1, chunk, new BinaryWriter(stream)));
        Assert.Equal(new byte[] { 5, 3, 0, 0, 0xFD, 0x0F }, stream.ToArray());
        VoxelChunk other = manager.GetChunk(3, 0, 3);
        other.Init(false);
        MapFileTask.Deserialize(MapFileTask.SetVoxelRotation, 1, other, new BinaryReader(stream), 0, 6);
        // Reading into another chunk restores the three 5s and leaves the fourth voxel at 0.
        Assert.Equal(new byte[] { 5, 5, 5, 0 }, Enumerable.Range(0, 4).Select(i => At(other, i, 0, 0).Rotation));

        for (int i = 0; i < 4096; i++) Assert.Equal(i, VoxelMath.KeyToIndexHex(VoxelMath.IndexToKeyHex(i)));
        Assert.Equal(1 | 2 << 4 | 3 << 8, VoxelMath.KeyToIndexHex(1, 2, 3));
        // Coordinates outside 0-15 give -1.
        foreach (var key in new[] { (-1, 0, 0), (0, 16, 0), (0, 0, -1), (16, 15, 15) })
            Assert.Equal(-1, VoxelMath.KeyToIndexHex(key.Item1, key.Item2, key.Item3));
        Assert.Null(manager.map.Get(-1, 0, 0));
        VoxelMath.GlobalKeyToIndex3D(new VoxelKey(35, 17, 250), out int chunkIndex, out int voxelIndex);
        Assert.Equal(new VoxelKey(35, 17, 250), VoxelMath.Index3DToGlobalKey(chunkIndex, voxelIndex));

        Vector3[] normals = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
        // For each of the 24 rotations, every side normal must turn into the side that
        // ArrayRotator's table names.
        for (byte r = 0; r < 24; r++)
            for (int side = 0; side < 6; side++)
                Assert.True(VoxelMath.GetRotation(r) * normals[side] == normals[ArrayRotator<bool>.indexes[r][side]], $"rotation {r} side {side}");
    }

    [Fact]
    public void PrerenderedView_IsKept_UntilAnEditMeshesTheChunkAgain()
    {
        var manager = World();
        VoxelChunk chunk = manager.GetChunk(2, 0, 2);
        chunk.Init(false);
        chunk.SetVoxel(I(1, 1, 1), Stone, false, false);
        Mesh released = chunk.AddView().Mesh;
        // The mesh of the first view is released with the view. By the next frame it compares
        // equal to null.
        chunk.ClearView(true);
        var source = new GameObject("2x0x2");
        source.AddComponent<MeshRenderer>();
        Mesh baked = source.AddComponent<MeshFilter>().sharedMesh = new Mesh();
        // A prerendered GameObject takes the place of meshing, and rendering keeps its baked mesh.
        chunk.SetPrerenderedView(source);
        Render(manager, chunk);
        Assert.Equal(VoxelChunkState.Rendered, chunk.State);
        Assert.Same(baked, chunk.views[0].Mesh);
        Host.Frame();
        Assert.True(released == null);

        chunk.SetVoxel(I(1, 2, 1), Stone, true, true);
        Render(manager, chunk);
        // An edit remeshes: a new mesh on the same GameObject, and two stacked stones give 10
        // faces.
        Assert.NotSame(baked, chunk.views[0].Mesh);
        Assert.Same(source, chunk.views[0].GameObject);
        Assert.Equal(10, Quads(chunk));
    }

    [Fact]
    public void Raycast_FindsTheFirstBlock_TheCellBeforeIt_AndTheFaceHit()
    {
        var manager = World();
        VoxelChunk chunk = manager.GetChunk(0, 0, 0);
        chunk.Init(false);
        chunk.SetVoxel(I(5, 3, 5), Stone, false, false);

        Assert.True(manager.worker.VoxelRaycast(new Vector3(5.5f, 10f, 5.5f), Vector3.down, 20f, out var free, out var busy, out var point, out byte side));
        // Casting down onto (5,3,5) hits its top face, side 2. The free cell is the one above, and
        // the hit point has y = 4.
        Assert.Equal((new VoxelKey(5, 3, 5), new VoxelKey(5, 4, 5), (byte)2), (busy.GlobalKey, free.GlobalKey, side));
        Assert.Equal(4f, point.y, 4);
        Assert.Same(chunk, free.Voxel.parent);
        Assert.True(manager.worker.VoxelRaycast(new Vector3(0.5f, 3.5f, 5.5f), Vector3.right, 20f, out free, out busy, out point, out side));
        // Casting right enters through side 1 at x = 5, with (4,3,5) as the free cell. A 3-unit
        // ray falls short.
        Assert.Equal((new VoxelKey(4, 3, 5), (byte)1, 5f), (free.GlobalKey, side, point.x));
        Assert.False(manager.worker.VoxelRaycast(new Vector3(0.5f, 3.5f, 5.5f), Vector3.right, 3f, out free, out busy, out point, out side));
        Assert.Null(busy);

        var outside = new VoxelWrap();
        manager.GetVoxel(outside, new VoxelKey(-1, 3, 5));
        // Outside the world the wrap is null, has no parent and has value 0.
        Assert.True(outside.isNull && outside.parent == null && outside.Value == 0);
    }

    [Fact]
    public void StairFaces_LitByTheirOwnNormals_ExactMeshesStayOutOfThePools()
    {
        var manager = World();
        var stair = new Mesh();
        new StairBuilder(manager.Settings.uvSize).BuildSingleVoxel(manager.Settings.dataMap[Stone], stair);
        Vector3[] normals = { Vector3.right, Vector3.left, Vector3.left, Vector3.up, Vector3.up,
            Vector3.down, Vector3.forward, Vector3.forward, Vector3.back, Vector3.back };
        // The stair's ten faces are read one normal per quad, every fourth vertex.
        Assert.Equal(normals, stair.normals.Where((n, i) => i % 4 == 0));

        // An exact-size mesh, handed back, is not given out later as one of the smallest pool's.
        var exact = new MultiPoolMeshHolder(true);
        var box = new BoxData { meshHolder = exact, voxelData = manager.Settings.dataMap[Stone] };
        manager.Settings.defaultMeshBuilders.BuildByData(box);
        exact.CloseBuffer();
        exact.Release();
        var pooled = new MultiPoolMeshHolder(false);
        box.meshHolder = pooled;
        manager.Settings.defaultMeshBuilders.BuildByData(box);
        manager.Settings.defaultMeshBuilders.BuildByData(box);
        pooled.CloseBuffer();
        // Two boxes give 12 visible quads in a pooled mesh with room for 128.
        Assert.Equal((128, 12), (pooled.meshes[0].MaxQuadCount, pooled.meshes[0].visibleQuadCount));
    }

    [Fact]
    public void ObjModel_PreviewMesh_AndClouds()
    {
        var manager = World();
        var parser = new ObjParser();
        parser.Parse("v -0.5 -0.5 -0.5\nv 0.5 -0.5 -0.5\nv 0.5 0.5 -0.5\nv -0.5 0.5 -0.5\nvt 0 0\nvt 1 1\nvn 0 0 -1\n"
            + "f 1/1/1 2/1/1 3/2/1 4/2/1\nf 1/1/1 3/2/1 4/2/1\n");
        Assert.Equal(8, parser.rawMesh.ver.Count);
        Assert.Equal(new Vector2(1, 1), parser.rawMesh.tex[2]);
        // The second face has only three indices, so the parser repeats a vertex. That gives 8
        // vertices, the last two equal.
        Assert.Equal(parser.rawMesh.ver[6], parser.rawMesh.ver[7]);

        var model = new TelnoFen.VoxelEngine.DLL.Mesh();
        model.SetSize(2);
        parser.rawMesh.ver.CopyTo(model.vertices);
        parser.rawMesh.nor.CopyTo(model.normals);
        parser.rawMesh.col.CopyTo(model.colors);
        parser.rawMesh.tex.CopyTo(model.uv);
        model.triangles = parser.rawMesh.tri.ToArray();
        model.visibleQuadCount = 2;
        manager.Settings.dataMap[Plant].Mesh = model;
        var custom = new CustomBuilder(manager.Settings.uvSize);
        var unityMesh = new Mesh();
        custom.BuildSingleVoxel(manager.Settings.dataMap[Plant], unityMesh);
        Assert.Equal(8, unityMesh.vertexCount);
        // The parsed corner at -0.5 comes out at the origin.
        Assert.Equal(new Vector3(0, 0, 0), unityMesh.vertices[0]);
        Assert.Equal(new[] { 4, 6, 7 }, unityMesh.triangles.Skip(9).Take(3));

        var box = new Mesh();
        manager.Settings.defaultMeshBuilders.BuildSingleVoxel(manager.Settings.dataMap[Stone], box);
        Assert.Equal(24, box.vertexCount);
        // 24 vertices, with bounds reaching 1.0005, just past the unit cube.
        Assert.Equal(new Vector3(1.0005f, 1.0005f, 1.0005f), box.bounds.max);

        manager.Settings.renderGraphics = true;
        manager.Settings.CloudMaterial = new Material(Shader.Find("Standard"));
        manager.Clouds.UpdateClouds();
        GameObject layer = manager.Settings.parent.transform.GetChild(0).gameObject;
        Mesh clouds = layer.GetComponent<MeshFilter>().sharedMesh;
        Assert.True(layer.activeSelf);
        Assert.True(clouds.vertexCount > 0 && clouds.vertexCount % 8 == 0 && clouds.triangles.Length == clouds.vertexCount * 3 / 2);
        // With the content client settings blanked, the cloud layer sits at 16 + 8 = 24.
        Assert.Equal(16 + 8, layer.transform.position.y);
        float x = layer.transform.position.x;
        for (int i = 0; i < 120; i++)
        {
            Host.Frame();
            manager.Clouds.UpdateClouds();
        }
        // Over 120 frames the clouds drift one unit in x.
        Assert.Equal(x + 1f, layer.transform.position.x, 2);
    }
}
