/*
 * Base of the chunk pipeline tasks. A caller assigns a chunk, polls CollectData until it returns
 * true, then calls Start and ReleaseData; subclasses supply ReadyState and Perform. Start runs
 * Perform and always calls Complete afterwards. A failure on an assigned chunk is logged and
 * announced through SomethingWentWrong.
 */
using System;
using UnityEngine;

using System.IO.Compression;
using Ionic.Zlib;

using TelnoFen.Infrastructure;
using TelnoFen.VoxelEngine.MapFile;
using TelnoFen.VoxelEngine.Lighting;

namespace TelnoFen.VoxelEngine {
    public class VoxelChunkTask : AsyncTask {

        public static event Action<VoxelChunk> SomethingWentWrong;

        public VoxelChunk Chunk;
        public VoxelQueueItem item;
        public ThreadHolder threadHolder;

        protected VoxelManager voxelManager_;
        public bool virgin;

        public virtual int ReadyState {
            get {
                return (int)VoxelChunk.ChunkState.Uninitialized;
            }
        }

        protected bool NeedToCalc {
            get {
                // Work is needed only for a non-empty chunk that lacks a prerendered mesh, has a
                // dif, or has a neighbour with one. Otherwise the subclasses skip their
                // calculation but still step through their states.
                return !Chunk.Empty && (!Chunk.hasPrerenderedMesh || Chunk.neighbourHasDif || Chunk.dif != null);
            }
        }

        public VoxelChunkTask() {
            virgin = true;
            SingletonManager.Get(out voxelManager_);
        }

		public void Assign( VoxelChunk chunk) {
			Chunk = chunk;
		}

        public virtual bool CollectData() {
            return true;
        }

        public virtual void ReleaseData() {

        }

        public override void Start() {
            try {
                Perform();
            } catch(Exception e) {
                if(Chunk == null) {
                    Log.Exception(e);
                }else {
                    // A chunk without map data is marked NoMap before the failure is reported.
                    if (Chunk.HasMap == false) {
                        Chunk.UpdateState(VoxelChunk.ChunkState.NoMap);
                    }

                    Log.Error("Unable to perform task {1} for {0}", Chunk, GetType().Name);
                    Log.Exception(e);
                    if (SomethingWentWrong != null) {
                        SomethingWentWrong(Chunk);
                    }
                }
            } finally {
                Complete();
            }
        }

        protected virtual void Perform() {
        }

        private void CompleteAsync() {
            ProfilerBridge.intance.UpdateAction = null;
            ProfilerBridge.intance.UpdateCompleteAction = null;
            Complete();
        }
    }
}
