/*
 * Prepares a voxel world for one island and hands it to the streaming runtime. Init gathers the
 * shared managers. LoadMap queues the map bytes, an optional prerendered mesh bundle and the voxel
 * model text files, and OnDataLoaded queues the texture atlas bundle and the prefabs.
 * InitVoxelManager, queued by LoadMap, turns all of this into the VoxelManager settings, filling
 * per-voxel data in a fixed order because each later pass reads what an earlier one wrote. Start
 * then shows the camera, drives the clouds each frame and starts the runtime.
 */
using TelnoFen.FX;
using TelnoFen.Infrastructure;
using TelnoFen.Infrastructure.FileSystem;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.MeshParser;
using TelnoFen.VoxelEngine.MapFile;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
namespace TelnoFen.VoxelEngine
{
    public class VoxelEnviroment : Singleton
    {
        public LoadInitialChunksTask LoadInitialChunksTask;
        /// <summary>
        /// When set, this is passed to VoxelMapFile and read by the runtime, which then treats
        /// every chunk as loaded up front and does not unload chunks by distance.
        /// </summary>
        public bool loadSyncMode = false;
        /// <summary>
        /// LoadMap sets this only for islands that have a map mesh and allow neither building nor
        /// digging. The runtime then uses at most one load queue and skips mesh flushing, clearing
        /// and quick updates.
        /// </summary>
        public bool prerenderedOnlyMode = false;
        public VoxelMapFile mapFile;
        FileHolder mapDataFile_;
        FileHolder mapMeshFile_;
        VoxelEnviromentRuntime runtime_;
        FileHolder textureBundleFile_;
        GameObject preloadedMesh_;
        /// <summary>
        /// Model files keyed by model id. PreloadVoxelModels fills it, and AssignVoxelModels
        /// matches the keys against VoxelData.ModelId.
        /// </summary>
        Dictionary<ushort, FileHolder> VoxelModels;
        CameraManager cameraManager_;
        FilesManager filesManager_;
        FXManager fxManager_;
        PrefabsManager prefabsManager_;
        VoxelManagerSettings settings_;
        UnityEvent unityEvent_;
        VoxelManager voxelManager_;
        public VoxelEnviroment()
        {
        }
        /// <summary>
        /// A holder is null until LoadMap or OnDataLoaded made it (the VoxelGenerator state loads
        /// no map), and mapMeshFile_ whenever the island has no map mesh URL.
        /// </summary>
        public override void Dispose()
        {
            textureBundleFile_?.Dispose();
            mapDataFile_?.Dispose();
            if (mapMeshFile_ != null)
            {
                mapMeshFile_.Dispose();
            }
            if (VoxelModels != null)
            {
                foreach (FileHolder model in VoxelModels.Values)
                {
                    model.Dispose();
                }
            }
        }
        public override void Init()
        {
            SingletonManager.Get<FilesManager>(out filesManager_);
            SingletonManager.Get<PrefabsManager>(out prefabsManager_);
            SingletonManager.Get<VoxelManager>(out voxelManager_);
            SingletonManager.Get<CameraManager>(out cameraManager_);
            SingletonManager.Get<UnityEvent>(out unityEvent_);
            SingletonManager.TryGet<FXManager>(out fxManager_);
            SingletonManager.Get<VoxelEnviromentRuntime>(out runtime_);
            // The camera stays hidden from here until Start shows it again.
            cameraManager_.SetVisiblePlease(this, false);
            settings_ = voxelManager_.Settings;
            // creativeMode is true only in the OfflineSandbox game state, and in that mode
            // InitVoxelManager skips the prerendered mesh.
            settings_.creativeMode = SingletonManager.Get<MagicCraft.GameStates.GameState>().type == MagicCraft.GameStates.GameStateType.OfflineSandbox;
            LoadInitialChunksTask = new LoadInitialChunksTask();
        }
        /// <summary>
        /// Only queues work: load tasks for the files and InitVoxelManager on the QueueManager. No
        /// file content is read here. prerenderedOnlyMode changes only when the island has a map
        /// mesh URL; otherwise it keeps its current value.
        /// </summary>
        public void LoadMap(Island island, bool useDefaultHosting = true)
        {
            PreloadVoxelModels();
            mapDataFile_ = filesManager_.AddLoadTask(island.MapFileURL, FileType.Bytes, null, useDefaultHosting);
            if (!String.IsNullOrEmpty(island.MapMeshURL))
            {
                prerenderedOnlyMode = !(island.CanBuild || island.CanDig);
                mapMeshFile_ = filesManager_.AddLoadTask(island.MapMeshURL, FileType.Bundle, null, useDefaultHosting);
            }
            QueueManager queueManager;
            SingletonManager.Get<QueueManager>(out queueManager);
            queueManager.AddTask(InitVoxelManager);
        }
        public override void OnDataLoaded()
        {
            // InitVoxelManager later reads the "atlas" texture and the "meta" text asset from this
            // bundle.
            string bundlePath = ContentMap.Atlases[6].GetFullBundlePath();
            textureBundleFile_ = filesManager_.AddLoadBundleTask(bundlePath, null, true);
            prefabsManager_.Load(CompileConstants.MOBILE ? PrefabHolders.FX_MOBILE : PrefabHolders.Main);
        }
        public void Start()
        {
            cameraManager_.SetVisiblePlease(this, true);
            unityEvent_.Subscribe(UnityEventType.Update, voxelManager_.Clouds.UpdateClouds);
            runtime_.Start();
        }
        void AssignMeshBuilders()
        {
            Vector2 uvSize = settings_.uvSize;
            var boxBuilder = new BoxBuilder(uvSize);
            var crossBuilder = new CrossBuilder(uvSize);
            var stairBuilder = new StairBuilder(uvSize);
            var customBuilder = new CustomBuilder(uvSize);
            var slabBuilder = new SlabBuilder(uvSize);
            var carpetBuilder = new CarpetBuilder(uvSize);
            settings_.defaultMeshBuilders = boxBuilder;
            // Each builder kind is a single instance shared by every voxel that uses it. This pass
            // also copies model_id and sound_group_id into each VoxelData, and AssignVoxelModels
            // relies on ModelId to find voxels by model. A dataMap slot that is still null here is
            // created.
            foreach (VoxelsEntries voxel in ContentMap.Voxels.Values)
            {
                var voxelId = (ushort)voxel.id;
                var voxelData = settings_.dataMap[voxelId];
                if (voxelData == null)
                {
                    settings_.dataMap[voxelId] = voxelData = new VoxelData();
                }
                voxelData.ModelId = voxel.model_id;
                voxelData.soundGroup = voxel.sound_group_id;
                MeshBuilder builder;
                // Model ids 0, 1 and 4 share the box builder, while 2, 3, 10 and 11 each get their
                // own builder. Any other id, for example 7, falls to the custom builder.
                switch (voxel.model_id)
                {
                    case 0:
                        builder = boxBuilder;
                        break;
                    case 1:
                        builder = boxBuilder;
                        break;
                    case 2:
                        builder = crossBuilder;
                        break;
                    case 3:
                        builder = stairBuilder;
                        break;
                    case 4:
                        builder = boxBuilder;
                        break;
                    case 10:
                        builder = slabBuilder;
                        break;
                    case 11:
                        builder = carpetBuilder;
                        break;
                    default:
                        builder = customBuilder;
                        break;
                }
                settings_.AddBuilder(voxelId, builder);
            }
        }
        void AssignTextures(JSONObject jsonMeta)
        {
            // Atlas positions from the meta JSON are copied into ContentMap.Textures by id.
            // Entries whose id is not a known texture are ignored.
            foreach (JSONObject json in jsonMeta.list)
            {
                int id = 0;
                json.GetField(ref id, "id");
                TexturesEntries texture;
                if (ContentMap.Textures.TryGetValue(id, out texture))
                {
                    json.GetField(ref texture.atlasX, "x");
                    json.GetField(ref texture.atlasY, "y");
                }
            }
            List<VoxelTexturesEntries> orderedVoxelTextures = new List<VoxelTexturesEntries>(ContentMap.VoxelTextures.Values);
            // Sorting by texture_num means that when two entries for one voxel cover the same
            // side, the one with the higher texture_num is written last and wins.
            orderedVoxelTextures.Sort((a, b) => a.texture_num.CompareTo(b.texture_num));
            // The client's error texture fills every side of defaultVoxelData and of any voxel
            // with no usable texture entry. An errorTexture id missing from Textures makes this
            // lookup throw.
            int defTextureId = ContentMap.ClientSettings.errorTexture;
            TexturesEntries defTexture = ContentMap.Textures[defTextureId];
            settings_.defaultVoxelData = new VoxelData();
            settings_.defaultVoxelData.TexUVs = new Dictionary<byte, TextureUV>();
            foreach (byte side in BoxSide.sides)
            {
                settings_.defaultVoxelData.TexUVs[side] = new TextureUV(new Vector2(defTexture.atlasX, defTexture.atlasY), defTexture.flags);
            }
            foreach (VoxelsEntries voxel in ContentMap.Voxels.Values)
            {
                bool textureFounded = false;
                foreach (var voxelTexture in orderedVoxelTextures)
                {
                    TexturesEntries texture;
                    // An entry whose texture_id is unknown is skipped and does not count as found,
                    // so a voxel whose entries all miss falls back to the error texture.
                    if (voxelTexture.voxel_id == voxel.id
                        && ContentMap.Textures.TryGetValue(voxelTexture.texture_id, out texture))
                    {
                        textureFounded = true;
                        VoxelData vd = settings_.GetVoxelData((ushort)voxel.id, voxel.transparency == 1);
                        byte[] sides = GetSideBySide(voxelTexture.side);
                        foreach (byte side in sides)
                        {
                            vd.TexUVs[side] = new TextureUV(new Vector2(texture.atlasX, texture.atlasY), texture.flags);
                        }
                    }
                }
                if (!textureFounded)
                {
                    VoxelData vd = settings_.GetVoxelData((ushort)voxel.id, voxel.transparency == 1);
                    foreach (byte side in BoxSide.sides)
                    {
                        vd.TexUVs[side] = new TextureUV(new Vector2(defTexture.atlasX, defTexture.atlasY), defTexture.flags);
                    }
                }
                // Voxels with a light colour are also registered as light sources.
                if (!String.IsNullOrEmpty(voxel.light_color))
                {
                    settings_.AddLightSource((ushort)voxel.id, voxel.light_color);
                }
            }
        }
        void AssignVoxelFlags()
        {
            foreach (VoxelsEntries voxel in ContentMap.Voxels.Values)
            {
                settings_.SetFlags((ushort)voxel.id, voxel);
            }
        }
        void AssignVoxelModels()
        {
            if (VoxelModels != null)
            {
                VoxelData vd;
                foreach (var kvp in VoxelModels)
                {
                    ObjParser parser = new ObjParser();
                    parser.Parse(kvp.Value.loadedText);
                    // Vertices are read as quads of four, and each quad is drawn as two triangles
                    // using six indices: 24 vertices give 6 quads and 36 indices. Parsed indices
                    // beyond that count are dropped, and missing ones are filled with 0.
                    var quadsCount = parser.rawMesh.ver.Count / 4;
                    var trianglesCount = quadsCount * 6;
                    Vector3[] vertices = parser.rawMesh.ver.ToArray();
                    Vector3[] normals = parser.rawMesh.nor.ToArray();
                    Color32[] colors = parser.rawMesh.col.ToArray();
                    Vector2[] uvs = parser.rawMesh.tex.ToArray();
                    int[] triangles = new int[trianglesCount];
                    var tri = parser.rawMesh.tri.ToArray();
                    for (var i = 0; i < trianglesCount; i++)
                    {
                        if (i < tri.Length)
                        {
                            triangles[i] = tri[i];
                        }
                        else
                        {
                            triangles[i] = 0;
                        }
                    }
                    // Every voxel whose ModelId equals this model's key gets its own Mesh. The
                    // vertex, normal, colour and triangle arrays are shared between these meshes,
                    // and only the UVs differ.
                    for (ushort voxelId = 0; voxelId < settings_.dataMap.Length; voxelId++)
                    {
                        vd = settings_.dataMap[voxelId];
                        if (vd != null && vd.ModelId == kvp.Key)
                        {
                            DLL.Mesh mesh = new DLL.Mesh();
                            mesh.SetSize(quadsCount);
                            mesh.vertices = vertices;
                            mesh.normals = normals;
                            mesh.colors = colors;
                            mesh.uv = new Vector2[uvs.Length];
                            mesh.triangles = triangles;
                            mesh.visibleQuadCount = quadsCount;
                            // The UV offset comes from the first entry the voxel's TexUVs
                            // dictionary yields. If that dictionary is empty, side 0 of
                            // defaultVoxelData is used.
                            TextureUV texture = settings_.defaultVoxelData.TexUVs[0];
                            foreach (TextureUV uvTexture in vd.TexUVs.Values)
                            {
                                texture = uvTexture;
                                break;
                            }
                            // Model UVs are scaled into one atlas cell and then moved to the
                            // voxel's cell. With uvSize (0.0625, 0.0625), a model UV of (0.5, 1)
                            // becomes (0.03125, 0.0625) plus the texture offset.
                            for (int i = 0; i < uvs.Length; ++i)
                            {
                                mesh.uv[i] = new Vector2(uvs[i].x * settings_.uvSize.x, uvs[i].y * settings_.uvSize.y) + texture.uv;
                            }
                            vd.Mesh = mesh;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Maps a side code from the voxel texture table to the face indices it covers. Code 2
        /// covers four faces, and any code outside 1 to 7 returns the shared BoxSide.sides array,
        /// meaning all faces.
        /// </summary>
        byte[] GetSideBySide(int side)
        {
            switch (side)
            {
                case 1:
                    return new byte[] { 2 };
                case 2:
                    return new byte[] { 1, 4, 0, 5 };
                case 3:
                    return new byte[] { 3 };
                case 4:
                    return new byte[] { 1 };
                case 5:
                    return new byte[] { 0 };
                case 6:
                    return new byte[] { 5 };
                case 7:
                    return new byte[] { 4 };
                default:
                    return BoxSide.sides;
            }
        }
        /// <summary>
        /// Runs from the QueueManager after LoadMap, and needs textureBundleFile_ and mapDataFile_
        /// to hold loaded content by then.
        /// </summary>
        void InitVoxelManager()
        {
            PersistanceUserSettings userSettings;
            PersistanceManager.Get<PersistanceUserSettings>(out userSettings);
            // Because useLight is forced on, materials[0] is always the voxel material. The holder
            // prefab's renderer must carry at least five materials.
            settings_.useLight = true;
            GameObject holder = prefabsManager_.GetPrefab(PrefabNames.VoxelMaterialHolder);
            Material[] materials = holder.GetComponent<Renderer>().sharedMaterials;
            settings_.VoxelMaterial = new Material(settings_.useLight ? materials[0] : materials[1]);
            settings_.CloudMaterial = new Material(materials[2]);
            settings_.CloudMaterial.color = new Color(1f, 1f, 1f, 0.25f);
            settings_.CursorMaterial = new Material(materials[3]);
            settings_.CursorDestroyMaterial = new Material(materials[4]);
            Texture2D texture = textureBundleFile_.loadedAssetBundle.LoadAsset<Texture2D>("atlas");
            settings_.VoxelMaterial.mainTexture = texture;
            int maxVoxelId = 0;
            int count = 0;
            // The per-id arrays are sized by the highest voxel id, not by the number of voxels.
            // Ids 1, 5 and 9 give arrays of length 10, with the unused slots left null.
            foreach (VoxelsEntries data in ContentMap.Voxels.Values)
            {
                ++count;
                if (data.id > maxVoxelId)
                {
                    maxVoxelId = data.id;
                }
            }
            settings_.dataMap = new VoxelData[maxVoxelId + 1];
            settings_.meshBuilders = new MeshBuilder[maxVoxelId + 1];
            TextAsset textAsset = textureBundleFile_.loadedAssetBundle.LoadAsset<TextAsset>("meta");
            JSONObject jsonMeta = new JSONObject(textAsset.text);
            // The order matters. AssignTextures sets TexUVs, AssignMeshBuilders sets ModelId and
            // fills empty slots, and AssignVoxelModels needs both to choose and texture model
            // meshes. Flags are applied last.
            AssignTextures(jsonMeta);
            AssignMeshBuilders();
            AssignVoxelModels();
            AssignVoxelFlags();
            // The prerendered mesh is attached to chunks before the map file is built.
            if (!voxelManager_.Settings.creativeMode)
            {
                PreloadMesh();
            }
            // The map file is built from the loaded bytes, in sync or async mode according to
            // loadSyncMode.
            settings_.mapFile = new VoxelMapFile(mapDataFile_.loadedBytes, loadSyncMode);
            fxManager_.InitParticleSystem();
        }
        void PreloadMesh()
        {
            // Each child of the instantiated mesh prefab goes to the chunk whose coordinates
            // appear in its name: a child named "part_3x0x12" goes to chunk (3, 0, 12). A name
            // without three numbers joined by x makes Int32.Parse throw.
            if (mapMeshFile_ != null)
            {
                preloadedMesh_ = (GameObject)mapMeshFile_.Instantiate();
                Regex regex = new Regex(@"(\d+)x(\d+)x(\d+)");
                // The children are copied into an array first, so the loop works over a fixed list
                // while chunks take their views.
                GameObject[] goList = new GameObject[preloadedMesh_.transform.childCount];
                for (int i = 0; i < preloadedMesh_.transform.childCount; ++i)
                {
                    goList[i] = preloadedMesh_.transform.GetChild(i).gameObject;
                }
                for (int i = 0; i < goList.Length; ++i)
                {
                    GameObject go = goList[i];
                    Match match = regex.Match(go.name);
                    int x = Int32.Parse(match.Groups[1].Value);
                    int y = Int32.Parse(match.Groups[2].Value);
                    int z = Int32.Parse(match.Groups[3].Value);
                    var chunk = voxelManager_.GetChunk(x, y, z);
                    chunk.SetPrerenderedView(go.gameObject);
                }
            }
        }
        void PreloadVoxelModels()
        {
            // Starts a fresh dictionary on each call and queues a text load for every model that
            // has a filename. Models without a filename get no entry, and a repeated id makes Add
            // throw.
            VoxelModels = new Dictionary<ushort, FileHolder>();
            foreach (var vm in ContentMap.VoxelModels.Values)
            {
                if (!String.IsNullOrEmpty(vm.filename))
                {
                    VoxelModels.Add((ushort)vm.id, filesManager_.AddLoadTextTask(vm.GetFullnamePath(), null, true));
                }
            }
        }
    }
}
