/*
 * Streams voxel chunks around the player on two threads. A 20 ms timer calls UpdateStatus, which
 * runs a full pass after the player moves more than 4 units or when forced. That pass recomputes
 * each chunk's visibility from its flat distance, feeds visible chunks and their neighbours to a
 * chain of task queues, unloads chunks nothing visible needs, and starts the queues. On the main
 * thread, the Unity Update handler records the player position the timer reads, then flushes
 * meshes, clears the views of hidden chunks, redraws edited chunks and toggles views. Chunk flags,
 * the player position and the lock-guarded chunksToClear_ are shared between the two threads.
 */
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.MagicCraft.Content;
using System;
using System.Collections.Generic;
using System.Timers;
using UnityEngine;
using TelnoFen.VoxelEngine.Lighting;
namespace TelnoFen.VoxelEngine
{
    public class VoxelEnviromentRuntime : Singleton
    {
        /// <summary>
        /// Stays 0 until OnDataLoaded sets the platform distance. ToggleMaxDistance switches it to
        /// int.MaxValue and back.
        /// </summary>
        public int visibilityRange = 0;
        /// <summary>
        /// Set when a forced UpdateStatus finds another pass running, so that the next pass does
        /// the full recompute.
        /// </summary>
        public bool needToUpdateStatus = false;
        /// <summary>
        /// Chunks hidden by the timer pass wait here for the main thread to clear their views. Both
        /// sides lock it with Monitor. It stays null in prerendered-only mode.
        /// </summary>
        private Queue<VoxelChunk> chunksToClear_;
        /// <summary>
        /// Starts at float.MinValue, so the first distance check overflows to infinity and the
        /// first pass recomputes everything.
        /// </summary>
        private Vector3 lastPlayerPosition_ = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        private Vector3 playerPosition3D_;
        private VoxelEnviromentTaskQueue[] queues_;
        private System.Timers.Timer updateStatusInterval_;
        /// <summary>
        /// 1 while a status pass runs and 0 otherwise. It is taken with CompareExchange.
        /// </summary>
        int updatingStatus_ = 0;
        PlayerManager playerManager_;
        private Vector2 playerPosition2D_;
        private bool started_;
        ThreadManager threadManager_;
        UnityEvent unityEvent_;
        LightWorker updateLightWorker_;
        VoxelEnviroment voxelEnviroment_;
        VoxelManager voxelManager_;
        public VoxelEnviromentRuntime()
        {
        }
        public override void Dispose()
        {
            VoxelChunkTask.SomethingWentWrong -= HandleSomethingWentWrong;
            // The timer is unhooked and stopped before the queues are disposed, so it starts no
            // new pass on them.
            StopUpdateInterval();
            if (queues_ != null)
            {
                for (var i = 0; i < queues_.Length; ++i)
                {
                    queues_[i].Dispose();
                }
            }
            ObjectPool.ClearAll();
        }
        public override void Init()
        {
            // The managers are fetched before PrebakePools, which reads threadManager_ and
            // voxelManager_.
            updateLightWorker_ = new LightWorker();
            SingletonManager.TryGet(out playerManager_);
            SingletonManager.Get(out unityEvent_);
            SingletonManager.Get(out threadManager_);
            SingletonManager.Get(out voxelManager_);
            SingletonManager.Get(out voxelEnviroment_);
            GameObject go = new GameObject("ProfilerBridge");
            go.AddComponent<ProfilerBridge>();
            PrebakePools();
        }
        public override void OnDataLoaded()
        {
            visibilityRange = CompileConstants.MOBILE ? ContentMap.VoxelSettings.visibilityDistanceMobile : ContentMap.VoxelSettings.visibilityDistancePC;
        }
        public override void OnLogicLoaded()
        {
            if (playerManager_ != null)
            {
                // The player controller stays disabled from here until Start enables it.
                playerManager_.PlayerController.SetEnabledPlease(this, false);
            }
        }
        public override void OnThreadStop()
        {
            Log.Info("StopUpdateInterval");
            // Stops the timer and disables every queue without disposing any of them.
            StopUpdateInterval();
            if (queues_ != null)
            {
                for (var i = 0; i < queues_.Length; ++i)
                {
                    queues_[i].enabled = false;
                }
            }
        }
        /// <summary>
        /// This can be entered from the timer thread and from the main thread. updatingStatus_ is
        /// set atomically, so one call at a time runs; a forced call that finds another running
        /// leaves the full pass to the next tick.
        /// </summary>
        public void UpdateStatus(bool force)
        {
            if (started_ && System.Threading.Interlocked.CompareExchange(ref updatingStatus_, 1, 0) == 0)
            {
                threadManager_.inProgressBy.SetEnable(this, true);

                // Movement is measured in 3D from the last full pass. Going from (0,0,0) to
                // (3,0,3) is about 4.24 units and triggers a full pass, while (2,0,2), at about
                // 2.83 units, does not.
                float distance = Vector3.Distance(lastPlayerPosition_, playerPosition3D_);
                if (distance > 4f || force || needToUpdateStatus)
                {
                    needToUpdateStatus = false;
                    lastPlayerPosition_ = playerPosition3D_;
                    // Visibility is computed first, so neighbour loading sees the new visible
                    // flags. The queues are re-sorted afterwards.
                    CheckVisibilityByDistance(playerPosition3D_);
                    LoadNeighboursIfNessesary();
                    for (int i = 0; i < queues_.Length; ++i)
                    {
                        queues_[i].Sort();
                    }
                }
                // Queues are started from last to first, so in the full chain mesh goes first,
                // then light, loadLight and load. This step runs on every pass, even when the
                // player has not moved.
                for (int i = 0; i < queues_.Length; ++i)
                {
                    int k = queues_.Length - i - 1;
                    var queue = queues_[k];
                    if (queue.allowAutoStart)
                    {
                        queue.TryStart(0);
                    }
                }
                // The flag is released only after the queues have started. An exception before
                // this point leaves it at 1 until Tick resets it.
                updatingStatus_ = 0;
                threadManager_.inProgressBy.SetEnable(this, false);
            }
            else if (started_ && force)
            {
                // Records the forced request for the next pass to pick up.
                needToUpdateStatus = true;
            }
        }
        internal void Start()
        {
            // Runs only once. The queues are built from the modes VoxelEnviroment holds at this
            // moment.
            if (!started_)
            {
                InitQueues();
                if (voxelEnviroment_.loadSyncMode)
                {
                    // In sync mode, every chunk that is still unloaded is marked Loaded up front.
                    AssumeChunksLoaded();
                }
                VoxelChunkTask.SomethingWentWrong += HandleSomethingWentWrong;
                // The timer raises Tick every 20 ms on a thread-pool thread.
                updateStatusInterval_ = new System.Timers.Timer(20);
                updateStatusInterval_.AutoReset = true;
                updateStatusInterval_.Elapsed += Tick;
                updateStatusInterval_.Start();
                unityEvent_.Subscribe(UnityEventType.Update, UnityUpdate);
                // Called directly so the player position is set before the first status pass.
                UnityUpdate();
                UpdateStatus(true);
                if (playerManager_ != null)
                {
                    playerManager_.PlayerController.SetEnabledPlease(this, true);
                }
                started_ = true;
            }
        }
        internal void ToggleMaxDistance()
        {
            if (visibilityRange == int.MaxValue)
            {
                // Re-running OnDataLoaded restores the platform distance. Either way, a forced
                // pass follows.
                OnDataLoaded();
            }
            else
            {
                visibilityRange = int.MaxValue;
            }
            UpdateStatus(true);
        }
        static void FillMap(VoxelByteArray map)
        {
            // Used by PrebakePools to clear each pooled map as it is created.
            map.Clear();
        }
        void AssumeChunksLoaded()
        {
            for (int idx = 0; idx < voxelManager_.map.Length; ++idx)
            {
                VoxelChunk chunk = voxelManager_.map[idx];
                // Each unloaded chunk is moved through Loading and Decoded to Loaded, in that
                // order. Chunks in any other state are left alone.
                if (chunk.State == VoxelChunkFlags.Unloaded)
                {
                    chunk.UpdateState(VoxelChunkFlags.Loading);
                    chunk.UpdateState(VoxelChunkFlags.Decoded);
                    chunk.UpdateState(VoxelChunkFlags.Loaded);
                }
            }
        }
        void CheckChunkState(VoxelChunk chunk)
        {
            // Visible chunks are offered to every queue that allows automatic adding, with the
            // last argument true when the chunk is more than 16 units away.
            if (chunk.visible)
            {
                for (int i = 0; i < queues_.Length; ++i)
                {
                    if (queues_[i].allowAutoAdd)
                    {
                        queues_[i].TryAdd(chunk, true, chunk.distance > 16f);
                    }
                }
            }
            else if (chunk.Is(VoxelChunkFlags.PrepareToUnload))
            {
                // Hidden chunks marked PrepareToUnload switch to Clearing and are handed to the
                // main thread through chunksToClear_.
                chunk.UpdateState(VoxelChunkFlags.Clearing);
                try
                {
                    System.Threading.Monitor.Enter(chunksToClear_);
                    chunksToClear_.Enqueue(chunk);
                }
                finally
                {
                    System.Threading.Monitor.Exit(chunksToClear_);
                }
            }
        }
        void CheckVisibilityByDistance(Vector3 playerPosition)
        {
            for (int idx = 0; idx < voxelManager_.map.Length; ++idx)
            {
                VoxelChunk chunk = voxelManager_.map[idx];
                // Distance is measured flat, in X and Z, from the chunk middle to
                // playerPosition2D_. A chunk is visible only when strictly closer than
                // visibilityRange, so with a range of 64 a chunk exactly 64 units away is hidden.
                Vector2 chunkPosition2D = new Vector2(chunk.WorldPositionMid.x, chunk.WorldPositionMid.z);
                chunk.distance = Vector2.Distance(chunkPosition2D, playerPosition2D_);
                chunk.visible = chunk.distance < visibilityRange;
                CheckChunkState(chunk);
            }
            // Unloading runs as a second loop so that every visible flag is current before
            // ChunkIsUseless checks neighbours.
            if (!voxelEnviroment_.loadSyncMode)
            {
                for (int idx = 0; idx < voxelManager_.map.Length; ++idx)
                {
                    VoxelChunk chunk = voxelManager_.map[idx];
                    if (ChunkIsUseless(chunk))
                    {
                        chunk.Empty = false;
                        chunk.UpdateState(VoxelChunkFlags.Unloaded);
                        chunk.DisposeMap();
                    }
                }
            }
        }
        bool ChunkIsUseless(VoxelChunk chunk)
        {
            // A hidden, non-empty chunk that passes the Loaded/Full state check counts as useless
            // unless one of its neighbours or any chunk in its own column is visible.
            if (!chunk.visible && !chunk.Empty && chunk.Is(VoxelChunkFlags.Loaded | VoxelChunkFlags.Full, true))
            {
                for (var i = 0; i < VoxelKey.Neighbours.Length; ++i)
                {
                    VoxelKey key = chunk.ChunkKey + VoxelKey.Neighbours[i];
                    int index = VoxelMath.KeyToIndexHex(key);
                    // Keys that give indices outside 0 to 4095, the size of the map, are skipped.
                    if (index >= 0 && index < 4096 && voxelManager_.map[index].visible)
                    {
                        return false;
                    }
                }
                for (var y = 0; y < voxelManager_.Settings.LevelSizeY; ++y)
                {
                    VoxelKey key = new VoxelKey(chunk.ChunkKey.x, y, chunk.ChunkKey.z);
                    int index = VoxelMath.KeyToIndexHex(key);
                    if (index >= 0 && index < 4096 && voxelManager_.map[index].visible)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        void HandleSomethingWentWrong(VoxelChunk chunk)
        {
            // In sync mode, or when the chunk has no map, the chunk is reloaded through a full
            // LoadChunkTask on the calling thread. A forced pass follows in every case.
            if (voxelEnviroment_.loadSyncMode || !chunk.HasMap)
            {
                LoadChunkTask task = new LoadChunkTask();
                task.FullProcess(chunk);
            }
            UpdateStatus(true);
        }
        void InitQueues()
        {
            if (voxelEnviroment_.prerenderedOnlyMode)
            {
                // Prerendered-only mode uses a single load queue, and none in sync mode, where
                // every chunk is loaded already. chunksToClear_ is never created.
                if (!voxelEnviroment_.loadSyncMode)
                {
                    VoxelEnviromentTaskQueue load;
                    load = new VoxelEnviromentTaskQueue<LoadChunkTask>();
                    load.SetUp(1, 2, false, null);
                    queues_ = new VoxelEnviromentTaskQueue[] { load };
                }
                else
                {
                    queues_ = new VoxelEnviromentTaskQueue[0];
                }
            }
            else
            {
                // Each queue is given the next stage as its last SetUp argument, forming the chain
                // load, loadLight, light, mesh, and sync mode drops the load stage. The array
                // order matters, because LoadNeighboursIfNessesary addresses queues by index.
                VoxelEnviromentTaskQueue mesh;
                mesh = new VoxelEnviromentTaskQueue<RenderChunkTask>();
                mesh.SetUp(4096, 8192, true, null);
                VoxelEnviromentTaskQueue light;
                light = new VoxelEnviromentTaskQueue<SpreadLightTask>();
                light.SetUp(512, 1024, true, mesh);
                VoxelEnviromentTaskQueue loadLight;
                loadLight = new VoxelEnviromentTaskQueue<FindLightTask>();
                loadLight.SetUp(8, 16, false, light);
                if (voxelEnviroment_.loadSyncMode)
                {
                    queues_ = new VoxelEnviromentTaskQueue[] { loadLight, light, mesh };
                }
                else
                {
                    VoxelEnviromentTaskQueue load;
                    load = new VoxelEnviromentTaskQueue<LoadChunkTask>();
                    load.SetUp(1, 2, false, loadLight);
                    queues_ = new VoxelEnviromentTaskQueue[] { load, loadLight, light, mesh };
                }
                chunksToClear_ = new Queue<VoxelChunk>();
            }
        }
        void LoadNeighboursIfNessesary()
        {
            // With two or more queues, the neighbours of visible chunks go to queue 1 and the
            // neighbours' neighbours go to queue 0. These are loadLight and load normally, or
            // light and loadLight in sync mode. With one queue, only direct neighbours are added,
            // and with none, nothing happens.
            for (int idx = 0; idx < voxelManager_.map.Length; ++idx)
            {
                VoxelChunk chunk = voxelManager_.map[idx];
                if (chunk.visible)
                {
                    if (queues_.Length > 1)
                    {
                        AddChunkNeighboursToQueue(chunk, 1);
                    }
                    else if (queues_.Length > 0)
                    {
                        AddChunkNeighboursToQueue(chunk, 0);
                    }
                }
            }
        }
        void AddChunkNeighboursToQueue(VoxelChunk chunk, int queueIndex)
        {
            for (var i = 0; i < VoxelKey.Neighbours.Length; ++i)
            {
                VoxelKey key = chunk.ChunkKey + VoxelKey.Neighbours[i];
                int index = VoxelMath.KeyToIndexHex(key);
                if (index >= 0 && index < 4096)
                {
                    VoxelChunk neighbour = voxelManager_.map[index];
                    queues_[queueIndex].TryAdd(neighbour, false, true);
                    // Recursion stops after one level, because the nested call passes queue 0.
                    if (queueIndex == 1)
                    {
                        AddChunkNeighboursToQueue(neighbour, 0);
                    }
                }
            }
        }
        void PreabakePool<T>(int count, ThreadObjectPool<T> pool, Action<T> action = null) where T : new()
        {
            // All count objects are taken before any is released, so the pool ends up holding
            // count distinct objects rather than one reused object. The optional action runs once
            // on each.
            var createdObjects = new List<T>();
            for (var i = 0; i < count; ++i)
            {
                var obj = pool.Get();
                if (action != null) action(obj);
                createdObjects.Add(obj);
            }
            for (var i = 0; i < count; ++i)
            {
                pool.Release(createdObjects[i]);
            }
            createdObjects.Clear();
        }
        void PrebakePools()
        {
            // 750 chunk maps are created and cleared. The light and renderer pools get one object
            // per thread as counted by threadManager_, and a full garbage collection is then
            // forced.
            PreabakePool(750, VoxelChunk.mapPool, FillMap);
            PreabakePool(threadManager_.TotalCount, voxelManager_.LightCalculationPool);
            PreabakePool(threadManager_.TotalCount, voxelManager_.Renderer.pool);
            GC.Collect();
        }
        void StopUpdateInterval()
        {
            // A second call finds the timer null and does nothing.
            if (updateStatusInterval_ != null)
            {
                updateStatusInterval_.Elapsed -= Tick;
                updateStatusInterval_.Stop();
                updateStatusInterval_ = null;
            }
        }
        void Tick(object sender, ElapsedEventArgs e)
        {
            bool entered = false;
            try
            {
                // The unlocked check skips ticks while a pass runs instead of queueing them on the
                // lock. Monitor on this keeps timer ticks from overlapping.
                if (updatingStatus_ == 0)
                {
                    System.Threading.Monitor.Enter(this);
                    entered = true;
                    UpdateStatus();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                // The exception is logged and the flag reset, so later ticks can run again.
                updatingStatus_ = 0;
            }
            finally
            {
                if (entered)
                {
                    System.Threading.Monitor.Exit(this);
                }
            }
        }
        void TryClearMesh()
        {
            try
            {
                System.Threading.Monitor.Enter(chunksToClear_);
                int i = 0;
                // At most two chunks with views are cleared per frame, and chunks without views
                // are dequeued without counting toward that limit.
                while (chunksToClear_.Count > 0 && i < 2)
                {
                    VoxelChunk chunk = chunksToClear_.Dequeue();
                    if (chunk.views != null && chunk.views.Count > 0)
                    {
                        chunk.ClearView(false);
                        ++i;
                    }
                    // Outside sync mode, a dequeued chunk that nothing visible needs is unloaded.
                    // Every other chunk returns to Full.
                    if (!voxelEnviroment_.loadSyncMode && ChunkIsUseless(chunk))
                    {
                        chunk.UpdateState(VoxelChunkFlags.Unloaded);
                        chunk.DisposeMap();
                    }
                    else
                    {
                        chunk.UpdateState(VoxelChunkFlags.Full);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(chunksToClear_);
            }
        }
        void TryUpdate()
        {
            for (int idx = 0; idx < voxelManager_.map.Length; ++idx)
            {
                VoxelChunk chunk = voxelManager_.map[idx];
                // Chunks flagged QuickUpdate are rebuilt at once on the main thread. They lose the
                // prerendered mesh, step through Loaded, LightFinding and Full, and are rendered
                // and flushed synchronously.
                if (chunk.Is(VoxelChunkFlags.QuickUpdate))
                {
                    chunk.hasPrerenderedMesh = false;
                    chunk.UpdateState(VoxelChunkFlags.Loaded);
                    chunk.UpdateState(VoxelChunkFlags.LightFinding);
                    chunk.UpdateState(VoxelChunkFlags.Full);
                    // A lastChangedVoxel of -1 means no pending edit. Otherwise daylight is
                    // recomputed from that voxel and the marker is cleared.
                    if (chunk.lastChangedVoxel >= 0)
                    {
                        VoxelKey key = VoxelMath.Index3DToGlobalKey(idx, chunk.lastChangedVoxel);
                        updateLightWorker_.RecomputeDay(key, chunk.lastChangedVoxel);
                        chunk.lastChangedVoxel = -1;
                    }
                    voxelManager_.Renderer.RenderAndFlushSync(chunk);
                }
            }
        }
        void UnityUpdate()
        {
            if (playerManager_ != null)
            {
                Vector3 position = playerManager_.PlayerActor.GameObject.transform.position;
                // The streaming centre is pushed half a chunk along the flat forward direction, so
                // loading favours what the player faces. It is stored in one step, as the timer
                // thread reads it.
                Vector3 forward = playerManager_.PlayerActor.GameObject.transform.forward;
                forward.y = 0f;
                forward.Normalize();
                forward *= voxelManager_.Settings.VoxelsChunkHalfSize;
                playerPosition3D_ = position + forward;
                playerPosition2D_ = new Vector2(playerPosition3D_.x, playerPosition3D_.z);
            }
            // In prerendered-only mode, only view toggling runs each frame.
            if (!voxelEnviroment_.prerenderedOnlyMode)
            {
                voxelManager_.Renderer.TryFlushMesh();
                TryClearMesh();
                TryUpdate();
            }
            SetViewByDistance();
        }
        void SetViewByDistance()
        {
            for (int idx = 0; idx < voxelManager_.map.Length; ++idx)
            {
                VoxelChunk chunk = voxelManager_.map[idx];
                if (chunk.views != null)
                {
                    for (int i = 0; i < chunk.views.Count; ++i)
                    {
                        VoxelChunkView view = chunk.views[i];
                        // SetActive is called only when a view's active state differs from the
                        // chunk's visible flag.
                        if (view.GameObject != null && view.GameObject.activeSelf != chunk.visible)
                        {
                            view.GameObject.SetActive(chunk.visible);
                        }
                    }
                }
            }
        }
        void UpdateStatus()
        {
            // This is the non-forced pass that Tick runs.
            UpdateStatus(false);
        }
    }
}
