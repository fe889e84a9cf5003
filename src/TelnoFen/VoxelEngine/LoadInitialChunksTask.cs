/*
 * Loads the chunks around the player at startup and reports progress until they are done. Start
 * records the player's position, hooks Flush to Unity's Update and runs GetClosestChunks on a
 * reserved thread. That method builds and sorts the task list, then starts as many
 * LoadClosestChunks worker threads as the thread manager allows. The workers share tasks_ under a
 * lock and take tasks from its head, while inProgress counts the list builder and the live
 * workers. Flush ends the load through Break once no work, task or renderer is left, and a chunk
 * failure raised through VoxelChunkTask.SomethingWentWrong ends it the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Actors;
using System.Timers;
using TelnoFen.VoxelEngine.MapFile;
using UnityEngine;

namespace TelnoFen.VoxelEngine {
    public class LoadInitialChunksTask : ProgressableTask {

        public VoxelMapFile mapFile;
        private bool disposed_ = false;
        private ThreadHolder getClosestChunksThread;
        private PlayerManager playerManager_;
        private List<VoxelChunkTask> tasks_;
        private int tasksCount_;
        private ThreadManager threadManager_;
        private UnityEvent unityEvent_;
        private Vector2 playerPosition2D_;
        private VoxelEnviroment voxelEnviroment_;
        private VoxelManager voxelManager_;
        /// <summary>
        /// Stays above zero while the builder or a worker can still add or take tasks. It is
        /// changed only under lock(this).
        /// </summary>
        private int inProgress = 0;
        private System.Timers.Timer timer;

        public override float Weight { get { return 10; } }

        public LoadInitialChunksTask() {
            ObjectPool.ClearAll();
            SingletonManager.Get(out voxelManager_);
            SingletonManager.Get(out voxelEnviroment_);
            SingletonManager.TryGet(out playerManager_);
            SingletonManager.TryGet(out threadManager_);
            disposed_ = false;
        }

        public override void Start() {
            // In profiler mode no chunks are loaded and the task finishes at once.
            if (ThreadManager.profilerMode) {
                Complete();
                return;
            }

            VoxelChunkTask.SomethingWentWrong += HandleSomethingWentWrong;

            // With no player manager, the load centres on the origin.
            Vector3 playerPosition = playerManager_ != null ? playerManager_.PlayerActor.GameObject.transform.position : new Vector3();
            playerPosition2D_ = new Vector2(playerPosition.x, playerPosition.z);

            SingletonManager.Get<UnityEvent>(out unityEvent_);
            // Building the task list counts as work in progress, so Flush cannot end the load first.
            inProgress = 1;
            unityEvent_.Subscribe(UnityEventType.Update, Flush);

            if (threadManager_.TryReserve(out getClosestChunksThread, true)) {
                threadManager_.Start(getClosestChunksThread, GetClosestChunks, false, "GetClosestChunks");
            } else {
                throw new Exception("Unable to get thread!");
            }

            // Logs the load's counters and each renderer's state once a second until Break stops
            // the timer.
            timer = new System.Timers.Timer(1000);
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e) {
            Log.Temp("LoadInitialChunksTask states", inProgress, tasks_?.Count, voxelManager_.Renderer.renderers.Count);

            for (int i = 0; i < voxelManager_.Renderer.renderers.Count; i++) {
                VoxelChunkRenderer renderer = voxelManager_.Renderer.renderers[i];
                Log.Temp(i, renderer.HasMesh, renderer.Chunk);
            }
        }

        private void Add(List<VoxelChunkTask> tasks, VoxelChunkTask task, int x, int y, int z) {
            // Out-of-range keys are dropped, so only indices 0 to 4095 are looked up in the map
            // and chunks outside that range get no task.
            int key = VoxelMath.KeyToIndexHex(x, y, z);
            if (key < 0 || key >= 16 * 16 * 16)
                return;

            VoxelChunk chunk = voxelManager_.map[key];
            // Each queued chunk is marked visible with distance 1 before its task is assigned. One
            // chunk receives several tasks, one per stage.
            chunk.distance = 1;
            chunk.visible = true;
            task.Assign(chunk);
            tasks.Add(task);
        }

        /// <summary>
        /// Runs at most once, because of disposed_. It can be reached from Flush on the Unity
        /// thread or from a worker thread that raises SomethingWentWrong.
        /// </summary>
        private void Break() {
            if (disposed_ == false) {
                try {
                    // stop timer
                    if (timer != null) {
                        timer.Stop();
                        timer.Dispose();
                    }

                    // chunk failures of later loads are not this load's
                    VoxelChunkTask.SomethingWentWrong -= HandleSomethingWentWrong;

                    // we must get them all or we are stuck in "Complete" state
                    Monitor.Enter(tasks_);

                    // unsubscribe from unity event
                    if (unityEvent_ != null) {
                        unityEvent_.Unsubscribe(UnityEventType.Update, Flush);
                    }

                    // stop all loading threads
                    threadManager_.ReleaseAll();

                    // Emptying the list makes any worker still looping leave, since each worker
                    // checks tasks_.Count every round.
                    tasks_.Clear();

                    ObjectPool.ClearAll();
                    GC.Collect();

                } finally {
                    // disposed_ is set in finally, so a second call does nothing. Full progress is
                    // reported here because the workers only report values below 1.
                    disposed_ = true;
                    Monitor.Exit(tasks_);
                    ReportProgress(1);
                    Complete();
                }
            }
        }

        private void Flush() {
			voxelManager_.Renderer.TryFlushMesh();

            // Runs every frame on the Unity thread. Because && short-circuits, tasks_ is not read
            // while inProgress is nonzero, which covers the frames before GetClosestChunks has
            // created the list.
            if (inProgress == 0 && tasks_.Count == 0 && voxelManager_.Renderer.renderers.Count == 0) {
                Break();
            }
        }

        private void GetClosestChunks() {
            const int flatDist = 2;
            const int flatDistD = 1;
            // The cast and the integer division truncate toward zero. With ChunkSize 16, x = 40
            // gives chunk 2, and x = -5 gives chunk 0.
            int chunkX = (int)playerPosition2D_.x / voxelManager_.Settings.ChunkSize;
            int chunkZ = (int)playerPosition2D_.y / voxelManager_.Settings.ChunkSize;

            // add 5x5 chunks with maps
            bool prerenderedOnlyMode = voxelEnviroment_.prerenderedOnlyMode;
            tasks_ = new List<VoxelChunkTask>();
            // The outer 5 x 5 columns (offsets -2 to 2) get loading on every level and, unless
            // only prerendered meshes are used, light finding. With 4 levels that is 25 * 4 * 2 =
            // 200 tasks.
            for (int x = -flatDist; x <= flatDist; x++) {
                for (int z = -flatDist; z <= flatDist; z++) {
                    for (int y = 0; y < voxelManager_.Settings.LevelSizeY; y++) {
                        Add(tasks_, new LoadChunkTask(), x + chunkX, y, z + chunkZ);

                        if (prerenderedOnlyMode == false) {
                            Add(tasks_, new FindLightTask(), x + chunkX, y, z + chunkZ);
                        }
                    }
                }
            }

            if (prerenderedOnlyMode == false) {
                // add central 9 chunks with light and rendering
                for (int x = -flatDistD; x <= flatDistD; x++) {
                    for (int z = -flatDistD; z <= flatDistD; z++) {
                        for (int y = 0; y < voxelManager_.Settings.LevelSizeY; y++) {
                            Add(tasks_, new SpreadLightTask(), x + chunkX, y, z + chunkZ);
                            Add(tasks_, new RenderChunkTask(), x + chunkX, y, z + chunkZ);
                        }
                    }
                }
            }

            // preserve this value for proper progress report
            tasksCount_ = tasks_.Count;

            // sort chunks by Ready state
            tasks_.Sort((VoxelChunkTask a, VoxelChunkTask b) => {
                // Workers only ever take the head of the list, so sorting by ReadyState decides
                // the order in which the stages are handed out.
                return a.ReadyState.CompareTo(b.ReadyState);
            });

            threadManager_.Release(getClosestChunksThread);

            // and start loaders
            int id = 0;
            // Reserves worker threads until none is free or the list is already empty. This loop
            // removes no tasks itself; the workers do.
            while (tasks_.Count > 0) {
                ThreadHolder loadClosestChunksThread;
                if (threadManager_.TryReserve(out loadClosestChunksThread, false)) {
                    threadManager_.Start(loadClosestChunksThread, LoadClosestChunks, false, "LoadClosestChunks " + (++id));
                } else {
                    break;
                }
            }
            // Drops the builder's share of inProgress. Each worker adds its own share when it
            // starts.
            lock (this) inProgress--;
        }

        private void HandleSomethingWentWrong(VoxelChunk obj) {
            Break();
		}

		private void LoadClosestChunks() {
            try {
                // inProgress++ is not atomic, so it runs under the same lock(this) as the
                // decrements.
                Monitor.Enter(this);
                inProgress++;
            } finally {
                Monitor.Exit(this);
            }

            while (disposed_ == false && tasks_.Count > 0) {
                bool locked = false;
                try {
                    if (disposed_) {
                        break;
                    }
                    Monitor.Enter(tasks_);
                    locked = true;
                    // Checked again once the lock is held, since another worker may have emptied
                    // the list after the loop test.
                    if (tasks_.Count == 0) {
                        break;
                    }
                    VoxelChunkTask task = tasks_[0];
                    // A task is taken only when its chunk's State equals half of the task's
                    // ReadyState; for example, a ReadyState numbered 10 needs State 5. Otherwise
                    // the worker releases the lock and retries the same head task, so one waiting
                    // task holds back every worker.
                    int needState = task.ReadyState / 2;
					if (task.Chunk.State != needState) {
						continue;
					}
                    // CollectData runs under the list lock, so only one worker tests readiness and
                    // takes pool resources at a time. A false result leaves the task at the head
                    // to be tried again.
                    if (task.CollectData()) {
                        tasks_.RemoveAt(0);
                        // The lock is released before the task runs so other workers can take
                        // tasks in parallel. locked is cleared so finally does not exit the lock a
                        // second time.
                        Monitor.Exit(tasks_);
                        locked = false;

                        task.Chunk.UpdateState((VoxelChunk.ChunkState)task.ReadyState);
                        task.Start();
                        task.ReleaseData();
                        

                        // Progress is finished tasks over the count saved before sorting. For
                        // example, 272 tasks with 68 left gives 204 / 272 = 0.75. The value 1 is
                        // left to Break.
                        float currentCount = tasksCount_ - tasks_.Count;
                        float progress = currentCount / tasksCount_;
                        if (progress < 1)
                            ReportProgress(progress);
                    } else {
                        continue;
                    }
                } catch (Exception e) {
                    Log.Exception(e);
                    // Clearing the list makes every worker stop, after which Flush can end the
                    // load once the remaining work is gone.
                    tasks_.Clear();
                    break;
                } finally {
                    if (locked) {
                        Monitor.Exit(tasks_);
                    }
                }
            }

            // Each worker takes back its share of inProgress when it leaves the loop, for whatever
            // reason.
            try {
                Monitor.Enter(this);
                inProgress--;
            } finally {
                Monitor.Exit(this);
            }
        }
    }

}
