/*
 * Represents one cubic chunk of voxels: its world bounds derived from Index3D, voxel storage taken
 * from the static mapPool, a sparse dif of edits, a single VoxelChunkState flag and the list of
 * views that render it. SetVoxel writes through the chunk's reused voxel wrap, records the edit in
 * dif and marks chunks across touched faces as having a neighbour dif, moving them to
 * ReadyToUpdate when they are Rendered. Neighbour lookup maps side 0..5 to +x, -x, +y, -y, +z, -z
 * and crosses into the adjoining chunk through VoxelManager. The map is taken lazily by Init and
 * given back by DisposeMap, and views are released by DisposeView. Results of
 * GetClosestVoxelToWorldPosition come from one static VoxelEventArgs that every later lookup
 * overwrites.
 */
using TelnoFen.Infrastructure;
using TelnoFen.VoxelEngine.Logic;
using TelnoFen.VoxelEngine.Lighting;
using System;
using System.Collections.Generic;
using TelnoFen.Utils;
using UnityEngine;

namespace TelnoFen.VoxelEngine
{
    [Serializable]
    public partial class VoxelChunk : IDisposable, IEquatable<VoxelChunk>
    {
        /// <summary>
        /// Shared by every chunk: Init takes a map from it and DisposeMap gives the map back.
        /// </summary>
        public static ThreadObjectPool<VoxelByteArray> mapPool = new ThreadObjectPool<VoxelByteArray>();
        /// <summary>
        /// One instance serves every chunk; GetClosestVoxelToWorldPosition and CheckNeighbour
        /// refill and return it, so a caller must read the result before the next lookup.
        /// </summary>
        private static VoxelEventArgs voxelEventArgsPool_ = new VoxelEventArgs();
        /// <summary>
        /// When true, each constructed chunk gets a cube at its centre whose name, visibility and
        /// size UpdateName refreshes on every Update.
        /// </summary>
        private static bool addDebugBox_ = false;

        /// <summary>
        /// Packed chunk index; ChunkKey decodes it on every read and Equals compares chunks by it
        /// alone.
        /// </summary>
        public int Index3D
        {
            get;
            private set;
        }

        public Vector3 WorldPositionMax
        {
            get;
            private set;
        }

        public Vector3 WorldPositionMid
        {
            get;
            private set;
        }

        public Vector3 WorldPositionMin
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds one VoxelChunkState flag; Is compares it exactly or against a mask, and
        /// Interactable relies on the numeric order of the flags.
        /// </summary>
        public int State
        {
            get;
            private set;
        }

        public bool Disposed
        {
            get;
            private set;
        }

        public VoxelManagerSettings settings { get; private set; }

        /// <summary>
        /// Null until Init; GetNeighbour treats a neighbour without a map as missing, and SetVoxel
        /// skips the write when it is null.
        /// </summary>
        private VoxelByteArray map;

        /// <summary>
        /// Edits made with saveToDif, keyed by voxel index; created on the first such edit and
        /// keeping value and rotation only when they were given.
        /// </summary>
        public Array3D<VoxelHolder> dif;

        /// <summary>
        /// distance in chunks from visible block
        /// </summary>
        public float distance;
        /// <summary>
        /// index of the last changed voxel
        /// </summary>
        public int lastChangedVoxel = -1;
        /// <summary>
        /// magical box for debug
        /// </summary>
        private GameObject debugGameObject;

        /// <summary>
        /// Copy of settings.ChunkSize; it scales ChunkKey to world and voxel units and is the
        /// exclusive upper bound of local coordinates in the neighbour lookups.
        /// </summary>
        protected int chunkSize_;
        /// <summary>
        /// Current index in _meshHolders for building mesh
        /// </summary>
        protected int currentMeshHolder_;
        /// <summary>
        /// Local key of the voxel last resolved by GetClosestVoxelToWorldPosition; CheckNeighbour
        /// starts from it, so it must be set first.
        /// </summary>
        protected VoxelKey currentVoxelKey_;
        /// <summary>
        /// @see Manager of VoxelChunksView
        /// </summary>
        public List<VoxelChunkView> views;
        /// <summary>
        /// Chunk`s manager
        /// </summary>
        protected VoxelManager voxelManager_;
        /// <summary>
        /// Whether the chunk is in view range; the runtime and the initial load set it.
        /// </summary>
        internal bool visible;

        /// <summary>
        /// Starts in the Null state. With ChunkKey (1,0,2) and ChunkSize 16, WorldPositionMin is
        /// (16,0,32); Mid and Max add VoxelsChunkHalfSize and VoxelsChunkSize on each axis.
        /// </summary>
        public VoxelChunk(VoxelManagerSettings settings, int index3D)
        {
            State = VoxelChunkState.Null;
            Index3D = index3D;
            this.settings = settings;
            chunkSize_ = this.settings.ChunkSize;
            WorldPositionMin = (ChunkKey * chunkSize_).ToVector3();
            WorldPositionMid = new Vector3(
                WorldPositionMin.x + this.settings.VoxelsChunkHalfSize,
                WorldPositionMin.y + this.settings.VoxelsChunkHalfSize,
                WorldPositionMin.z + this.settings.VoxelsChunkHalfSize);
            WorldPositionMax = new Vector3(
                WorldPositionMin.x + this.settings.VoxelsChunkSize,
                WorldPositionMin.y + this.settings.VoxelsChunkSize,
                WorldPositionMin.z + this.settings.VoxelsChunkSize);
            // Neighbour chunk lookups and the block logic that SetVoxel notifies both go through
            // this manager.
            SingletonManager.Get(out voxelManager_);

            #region addDebugBox_
            if (addDebugBox_)
            {
                debugGameObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
                debugGameObject.transform.SetParent(settings.parent.transform);
                debugGameObject.transform.position = WorldPositionMid;
                UnityEngine.Object.Destroy(debugGameObject.GetComponent<Collider>());
                SingletonManager.Get<UnityEvent>().Subscribe(UnityEventType.Update, UpdateName);
                // Makes the first Update name the cube after its state.
                needToUpdateDebugName_ = true;
            }
            #endregion
        }

        /// <summary>
        /// Point the wrap at a voxel of this chunk
        /// </summary>
        /// <param name="voxelIndex3D"></param>
        /// <param name="wrap"></param>
        internal void GetVoxel(int voxelIndex3D, VoxelWrap wrap)
        {
            // The map is passed as it is, so on a chunk without a map the wrap receives a null
            // map.
            wrap.set(this, map, voxelIndex3D);
        }

        /// <summary>
        /// Removes the chunk origin in voxel units before packing: global (18,3,40) in chunk
        /// (1,0,2) with size 16 gives local (2,3,8).
        /// </summary>
        public int GlobalKey2Index(VoxelKey GlobalKey)
        {
            return VoxelMath.KeyToIndexHex(GlobalKey - ChunkKey * chunkSize_);
        }

        public VoxelKey ChunkKey
        {
            get { return VoxelMath.IndexToKeyHex(Index3D); }
        }

        public bool HasMap
        {
            get { return map != null; }
        }

        public bool Empty { get; set; }

        /// <summary>
        /// Check if mouse can interact with voxel
        /// </summary>
        /// <returns></returns>
        public bool Interactable
        {
            get
            {
                // Because the flags rise in value, Rendered and every later flag (ReadyToClear,
                // ReadyToUpdate, ReadyToGenerate, Generate) count as interactive; an empty chunk
                // counts whatever its state.
                return Empty || State >= VoxelChunkState.IsInteractive;
            }
        }

        /// <summary>
        /// Check bounds
        /// </summary>
        /// <param name="worldPosition">Vector to check</param>
        /// <returns></returns>
        public bool ContainsWorldPosition(Vector3 worldPosition)
        {
            // Both ends are inclusive, so a point on a face shared by two chunks is inside both.
            return WorldPositionMin.x <= worldPosition.x && worldPosition.x <= WorldPositionMax.x
                && WorldPositionMin.y <= worldPosition.y && worldPosition.y <= WorldPositionMax.y
                && WorldPositionMin.z <= worldPosition.z && worldPosition.z <= WorldPositionMax.z;
        }

        public void UpdateState(int newState)
        {
            needToUpdateDebugName_ = true;
            State = newState;
        }

        /// <summary>
        /// Same as UpdateState, but private; TryUpdateNeighbour calls it on the neighbouring chunk.
        /// </summary>
        private void SetState(int newState)
        {
            needToUpdateDebugName_ = true;
            State = newState;
        }

        /// <summary>
        /// Raised by every state change and cleared by UpdateName; it only has an effect while the
        /// debug cube exists.
        /// </summary>
        private bool needToUpdateDebugName_ = false;

        /// <summary>
        /// Runs only when addDebugBox_ subscribed it, which is also the only time debugGameObject
        /// exists. The cube hides once State reaches Rendered or any higher flag, and its scale on
        /// each axis is (16 - WhatPowerOfTwo(State)) * 0.2.
        /// </summary>
        private void UpdateName()
        {
            if (needToUpdateDebugName_)
            {
                needToUpdateDebugName_ = false;
                debugGameObject.name = string.Format("{0}: {1}", ChunkKey, VoxelChunkState.ToString(State));
                debugGameObject.SetActive(State < VoxelChunkState.Rendered);
                var power = 16 - EnumUtils.WhatPowerOfTwo(State);
                debugGameObject.transform.localScale = (new Vector3(power, power, power)) * 0.2f;
            }
        }

        /// <summary>
        /// Does nothing unless the chunk is Empty; otherwise it gives the chunk a map, clears Empty
        /// and, for a lit chunk, recalculates its light.
        /// </summary>
        public void TestEmptyAndLight()
        {
            if (Empty)
            {
                SetEmpty(false);
                RelightEmpty();
            }
        }

        /// <summary>
        /// A null value or rotation keeps the current one. When Empty is false and there is no map,
        /// the map write and neighbour updates are skipped but dif is still recorded.
        /// </summary>
        public virtual void SetVoxel(int voxelIndex3D, ushort? value, bool saveToDif, bool update, byte? rotation = null)
        {
            // SetEmpty also takes a map from the pool when the chunk has none, so the write below
            // can proceed.
            if (Empty) SetEmpty(false);
            
            // Local coordinates of the edited voxel, needed by the neighbour checks below.
            var key = VoxelMath.IndexToKeyHex(voxelIndex3D);
            if (map != null)
            {
                // Uses the chunk's own voxel wrap rather than the pool; CheckNeighbour reuses the
                // same wrap.
                voxel.set(this, map, voxelIndex3D);

                lastChangedVoxel = voxelIndex3D;

                // The daylight flag is cleared on every write, including one that changes only the
                // rotation.
                voxel.LightDay = false;
                if (value.HasValue) voxel.Value = value.Value;
                if (rotation.HasValue) voxel.Rotation = rotation.Value;
                if(update)
                {

                    // Only a Rendered chunk is queued for update; a chunk in any other state keeps
                    // its state.
                    if (State == VoxelChunkState.Rendered)
                    {
                        UpdateState(VoxelChunkState.ReadyToUpdate);
                    }

                    voxelManager_.BlockLogic.NotifyNeibours(this, voxelIndex3D);

                    // Each of the six faces is checked; TryUpdateNeighbour only affects chunks
                    // other than this one, so an interior voxel changes nothing outside the chunk.
                    TryUpdateNeighbour(key, 1, true);
                    TryUpdateNeighbour(key, 0, true);
                    TryUpdateNeighbour(key, 3, true);
                    TryUpdateNeighbour(key, 2, true);
                    TryUpdateNeighbour(key, 5, true);
                    TryUpdateNeighbour(key, 4, true);
                }
            }
            if(saveToDif)
            {
                // With both value and rotation null, nothing is recorded.
                if (value.HasValue || rotation.HasValue)
                {
                        if (dif == null)
                            dif = new Array3D<VoxelHolder>();

                        // An existing holder is merged: a value-only edit keeps an earlier
                        // rotation, and a rotation-only edit keeps an earlier value.
                        var edit = dif[voxelIndex3D];
                        if(edit == null)
                        {
                            edit = new VoxelHolder();
                        }
                        if (value.HasValue) edit.value = value;
                        if (rotation.HasValue) edit.rotation = rotation;                       
                        dif[voxelIndex3D] = edit;
                    // Without update, the chunks across the faces are still flagged
                    // neighbourHasDif but are not moved to ReadyToUpdate.
                    if (!update)
                    {
                        TryUpdateNeighbour(key, 1, false);
                        TryUpdateNeighbour(key, 0, false);
                        TryUpdateNeighbour(key, 3, false);
                        TryUpdateNeighbour(key, 2, false);
                        TryUpdateNeighbour(key, 5, false);
                        TryUpdateNeighbour(key, 4, false);
                    }
                }
            }
        }

        /// <summary>
        /// The map is taken whatever the argument, so SetEmpty(true) also leaves the chunk with a
        /// cleared map.
        /// </summary>
        internal void SetEmpty(bool empty)
        {
            if(!HasMap)
            {
                Init(true);
            }

            Empty = empty;
        }

        /// <summary>
        /// Acts only on a VoxelChunkLit, and it computes daylight before spreading lights.
        /// </summary>
        private void RelightEmpty()
        {
            var light = (this as VoxelChunkLit);
            if (light != null)
            {
                light.CalculateDayLight(false);
                light.CalculateLightsSpread();
            }
        }

        /// <summary>
        /// Takes a pooled wrap and releases it at the end. Only a different, existing chunk across
        /// the side is flagged, and it is moved to ReadyToUpdate only when render is set and it is
        /// Rendered.
        /// </summary>
        private void TryUpdateNeighbour(VoxelKey key, byte side, bool render)
        {
            var wrap = VoxelWrap.Get();
            GetNeighbour(wrap, key, side);
            // wrap.parent is null when the voxel lies on the world border.
            if (wrap.parent != this && wrap.parent != null)
            {
                wrap.parent.neighbourHasDif = true;
                if (render && wrap.parent.Is(VoxelChunkState.Rendered))
                {
                    wrap.parent.SetState(VoxelChunkState.ReadyToUpdate);
                }
            }
            VoxelWrap.Release(wrap);
        }

        /// <summary>
        /// Without filter the state must equal check; with filter, check is a mask such as InQueue,
        /// tested with EnumUtils.Contains.
        /// </summary>
        internal bool Is(int check, bool filter = false)
        {
            if (filter)
                return EnumUtils.Contains(check, State);
            return check == State;
        }

        #region IDisposable Members

        /// <summary>
        /// Disposer
        /// </summary>
        public void Dispose()
        {
            // The map goes back to mapPool and every view is released; Disposed stays set after
            // this.
            DisposeMap();
            DisposeView();
            Disposed = true;
        }

        public virtual void DisposeMap()
        {
            // map is nulled after release, so a second call does nothing.
            if (this.map != null)
            {
                mapPool.Release(this.map);
                this.map = null;
            }
        }

        #endregion

        public void Init(bool updateValues)
        {
            // A map that already exists is kept as it is and is not cleared; only a newly taken
            // map is cleared.
            if(this.map == null)
            {
                this.map = mapPool.Get();
                this.map.Clear();
            }
        }
        /// <summary>
        /// Gets closest visible (or not) Voxel to worldPosition (if exists)
        /// </summary>
        /// <param name="worldPosition">Position of intresting voxel</param>
        /// <param name="visible">Return visible block</param>
        /// <returns>Closest (visible/not) Voxel, otherwise NULL</returns>
        public VoxelEventArgs GetClosestVoxelToWorldPosition(Vector3 worldPosition, bool visible)
        {
            // Get upper-left-front corner
            Vector3 diff = worldPosition - this.WorldPositionMin;

            // Get local voxel coordinate
            int x = this.Floor(diff.x);
            int y = this.Floor(diff.y);
            int z = this.Floor(diff.z);

            // Floor clamps only the upper end to ChunkWidth; e.g. diff (3.7, 0.2, 9.0) gives key
            // (3,0,9).
            this.currentVoxelKey_ = new VoxelKey(x, y, z);

            var voxelIndex = VoxelMath.KeyToIndexHex(x, y, z);

            // A new wrap rather than a pooled one; it is not released.
            VoxelWrap wrap = new VoxelWrap(this, map, voxelIndex);

            if (wrap.Visible == visible)
            {
                voxelEventArgsPool_.Update(wrap, wrap.Value, voxelIndex);
                return voxelEventArgsPool_;
            }

            // A neighbour is checked only when the point lies exactly on a voxel face. diff.x =
            // 5.0 gives x = 5 and case 1 checks -x, while 5.3 checks no x side. Case 0 can hold
            // only through the clamp: if ChunkWidth is 15, diff.x = 16 gives x = 15 and x + 1 ==
            // 16.
            for (byte i = 0; i < 6; i++)
            {
                bool need;
                switch(i)
                {
                    case 0:
                    default: need = x + 1 == diff.x; break;
                    case 1: need = x == diff.x; break;
                    case 2: need = y + 1 == diff.y; break;
                    case 3: need = y == diff.y; break;
                    case 4: need = z + 1 == diff.z; break;
                    case 5: need = z == diff.z; break;
                }

                if (!need)
                    continue;

                VoxelEventArgs args;
                // Sides are tried in order 0..5, and the first match is returned.
                if(CheckNeighbour(visible, i, out args))
                {
                    return args;
                }
            }
            // Neither the voxel nor any checked neighbour matched the requested visibility.
            return null;
        }

        /// <summary>
        /// Point the wrap at the neighbour voxel
        /// </summary>
        /// <param name="wrap">Receives the neighbour</param>
        /// <param name="key">Coord of voxel in the current chunk</param>
        /// <param name="boxSide">Side to search</param>
        public void GetNeighbour(VoxelWrap wrap, VoxelKey key, byte boxSide)
        {
            GetNeighbour(wrap, key.x, key.y, key.z, boxSide);
        }


        /// <summary>
        /// Steps one voxel toward boxSide. Inside the chunk the wrap gets this chunk's voxel;
        /// otherwise it gets the voxel on the facing edge of the adjoining chunk. E.g. x = 0 on
        /// side 1 becomes ChunkWidth in the -x neighbour, with y and z unchanged.
        /// </summary>
        public void GetNeighbour(VoxelWrap wrap, int x, int y, int z, byte boxSide)
        {
            #region perfoming actual search
            switch (boxSide)
            {
                #region sides
                case 1:
                    x--;
                    break;
                case 0:
                    x++;
                    break;
                case 3:
                    y--;
                    break;
                case 2:
                    y++;
                    break;
                case 5:
                    z--;
                    break;
                case 4:
                    z++;
                    break;
                    #endregion 
            }
            #endregion
            // chunkSize_ is exclusive, so a stepped coordinate of -1 or chunkSize_ leaves this
            // chunk.
            if (x >= 0 && x < chunkSize_ && y >= 0 && y < chunkSize_ && z >= 0 && z < chunkSize_)
            {
                //
                // if neighbour exists in this chunk
                //
                GetVoxelAt(wrap, x, y, z);
                return;
            }
            #region if voxel is not in that chunk
            var neighbourChunk = voxelManager_.GetNeighbour(ChunkKey, boxSide);

            // if neigbor chunk doesn't exists or empty
            if (neighbourChunk == null || neighbourChunk.Is(VoxelChunkState.Null) || !neighbourChunk.HasMap)
            {
                // The wrap keeps the chunk, which may be null at the world border, with a null map
                // and index 0; callers check wrap.parent for null.
                wrap.set(neighbourChunk, null, 0);
            }
            else
            {
                #region voxel global key
                //Determine voxel index in neighbour chunk;
                
                switch (boxSide)
                {
                    case 1:
                        neighbourChunk.GetVoxelAt(wrap, settings.ChunkWidth, y, z);
                        break;
                    case 0:
                        neighbourChunk.GetVoxelAt(wrap, 0, y, z);
                        break;

                    case 3:
                        neighbourChunk.GetVoxelAt(wrap, x, settings.ChunkWidth, z);
                        break;
                    case 2:

                        neighbourChunk.GetVoxelAt(wrap, x, 0, z);
                        break;

                    case 5:
                        neighbourChunk.GetVoxelAt(wrap, x, y, settings.ChunkWidth);
                        break;
                    case 4:
                        neighbourChunk.GetVoxelAt(wrap, x, y, 0);
                        break;
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Same stepping as GetNeighbour, but it returns the chunk without checking its state or
        /// map. The result is this chunk while still inside, otherwise whatever VoxelManager
        /// returns, which may be null.
        /// </summary>
        public VoxelChunk GetNeighbourChunk(int x, int y, int z, byte boxSide)
        {
            #region perfoming actual search
            switch (boxSide)
            {
                #region sides
                case 1:
                    x--;
                    break;
                case 0:
                    x++;
                    break;
                case 3:
                    y--;
                    break;
                case 2:
                    y++;
                    break;
                case 5:
                    z--;
                    break;
                case 4:
                    z++;
                    break;
                    #endregion
            }
            #endregion
            if (x >= 0 && x < this.chunkSize_ && y >= 0 && y < this.chunkSize_ && z >= 0 && z < this.chunkSize_)
            {
                //
                // if neighbour exists in this chunk
                //
                return this;
            }
            #region voxel is not in that chunk
            var neighbourChunk = this.voxelManager_.GetNeighbour(this.ChunkKey, boxSide);

            return neighbourChunk;
            #endregion
        }

        public void GetVoxelAt(VoxelWrap wrap, int x, int y, int z)
        {
            // No bounds check; x, y and z must already be local coordinates within this chunk.
            wrap.set(this, this.map, VoxelMath.KeyToIndexHex(x, y, z));
        }

        /// <summary>
        /// Get voxel
        /// </summary>
        /// <param name="wrap">Receives the voxel</param>
        /// <param name="Key">Local key of the voxel in this chunk</param>
        public void GetVoxelAt(VoxelWrap wrap, VoxelKey Key)
        {
            wrap.set(this, this.map, VoxelMath.KeyToIndexHex(Key.x, Key.y, Key.z));
        }

        /// <summary>
        /// Get voxel by world position
        /// </summary>
        /// <param name="wrap">Receives the voxel</param>
        /// <param name="worldPosition">World position</param>
        public void GetVoxelAtWorldPosition(VoxelWrap wrap, Vector3 worldPosition)
        {
            // Get upper-left-front corner
            Vector3 diff = worldPosition - this.WorldPositionMin;

            // Get local voxel coordinate
            int x = this.Floor(diff.x);
            int y = this.Floor(diff.y);
            int z = this.Floor(diff.z);
            // The position should lie inside the chunk: Floor clamps only the upper end, so a
            // point below WorldPositionMin yields a negative coordinate.
            wrap.set(this, map, VoxelMath.KeyToIndexHex(x, y, z));
        }

        /// <summary>
        /// Reset or destroy render stuff if needed
        /// </summary>
        /// <param name="force">Destroy renders regardless of state</param>
        public void ClearView(bool force = false)
        {
            // Views are kept unless the chunk is ReadyToClear or force is set; State itself is not
            // changed here.
            if (State == VoxelChunkState.ReadyToClear || force)
            {
                DisposeView();
            }
        }

        public override string ToString()
        {
            return string.Format("VoxelChunk [{0} Empty:{1} {2}]", ChunkKey, Empty, VoxelChunkState.ToString(State));
        }
        /// <summary>
        /// Set by SetPrerenderedView and cleared by DisposeView.
        /// </summary>
        public bool hasPrerenderedMesh;

        /// <summary>
        /// Adopts an existing object instead of building a mesh, and does not position it. SetName
        /// runs before Add, so the first view is named with count 0.
        /// </summary>
        public VoxelChunkView SetPrerenderedView(GameObject source)
        {
            hasPrerenderedMesh = true;
            if(views == null)
            {
                views = new List<VoxelChunkView>();
            }
            var view = VoxelChunkView.CreatePrerendered(this, source, settings.VoxelMaterial, settings.parent.transform, 0, settings.renderGraphics, false);
            view.SetName(this, true);

            views.Add(view);
            return view;
        }


        public VoxelChunkView AddView()
        {
            if (views == null)
            {
                views = new List<VoxelChunkView>();
            }
            // A pooled view placed at WorldPositionMin, with a renderer only when
            // settings.renderGraphics is set and never with a collider.
            var view = VoxelChunkView.Create(this, settings.VoxelMaterial, settings.parent.transform, WorldPositionMin, settings.renderGraphics, false);
            view.SetName(this, false);

            views.Add(view);
            return view;
        }

        #region private members

        /// <summary>
        /// Reused wrap of this chunk; SetVoxel and CheckNeighbour both point it at the voxel they
        /// work on.
        /// </summary>
        private VoxelWrap voxel = new VoxelWrap();

        /// <summary>
        /// Check block in neighbour chunk
        /// </summary>
        private bool CheckNeighbour(bool visible, byte boxSide, out VoxelEventArgs args)
        {
            // When a match is found, nextKey steps currentVoxelKey_ by
            // VoxelKey.Directions[boxSide]; if the match lies in another chunk, the shift below
            // brings it into that chunk's local range. E.g. a step from x = 0 to -1 with chunk
            // size 16 becomes 15.
            var wrap = VoxelWrap.Get();
            this.GetNeighbour(wrap, currentVoxelKey_, boxSide);

            bool result = false;
            args = null;
            if (!wrap.isNull)
            {
                if (wrap.Visible == visible)
                {
                    if(wrap.parent != null)
                    {                       
                        VoxelKey nextKey = currentVoxelKey_ + VoxelKey.Directions[boxSide];

                        // The neighbour found is kept in voxel, since wrap goes back to its pool.
                        voxel.set(wrap.parent, wrap.map, wrap.Index3D);
                        if (voxel.parent != this)
                        {
                                switch (boxSide)
                            {
                                #region sides
                                case 1:
                                    nextKey.x += this.chunkSize_;
                                    break;
                                case 0:
                                    nextKey.x -= this.chunkSize_;
                                    break;
                                case 3:
                                    nextKey.y += this.chunkSize_;
                                    break;
                                case 2:
                                    nextKey.y -= this.chunkSize_;
                                    break;
                                case 5:
                                    nextKey.z += this.chunkSize_;
                                    break;
                                case 4:
                                    nextKey.z -= this.chunkSize_;
                                    break;
                                    #endregion 
                            }
                        }
                        var voxelIndex = VoxelMath.KeyToIndexHex(nextKey);
                        voxelEventArgsPool_.Update(voxel, voxel.Value, voxelIndex);
                        args = voxelEventArgsPool_;
                        result = true;
                    }
                }
            }
            VoxelWrap.Release(wrap);

            return result;
        }

        /// <summary>
        /// Each view is deactivated and returned to the view pool; the list is dropped, so the next
        /// AddView creates a new one.
        /// </summary>
        private void DisposeView()
        {
            if(views != null)
            {
                for (int i = 0; i < views.Count; i++)
                {
                    views[i].Release();
                }
                views.Clear();
                views = null;
            }
            hasPrerenderedMesh = false;
        }

        private int Floor(float value)
        {
            // Floors, then caps at ChunkWidth: 3.7 gives 3, and 17.4 with ChunkWidth 15 gives 15.
            return Mathf.Min(Mathf.FloorToInt(value), settings.ChunkWidth);
        }
        #endregion

        #region IEquatable<VoxelChunk> Members

        public bool Equals(VoxelChunk other)
        {
            // Two chunks with the same Index3D are equal whatever their maps or states.
            return this.Index3D == other.Index3D;
        }

        #endregion
        /// <summary>
        /// Set when an edit touches this chunk's face from a neighbour; it is never cleared.
        /// </summary>
        public bool neighbourHasDif;
    }
}
