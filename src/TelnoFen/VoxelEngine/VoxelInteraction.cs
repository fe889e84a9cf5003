/*
 * Turns player input into digging and building in the voxel world of the current island. The
 * constructor pulls shared managers from SingletonManager and hooks itself into the block logic,
 * the cursor and the hand controller. Start must run next to subscribe UnityUpdate to the
 * per-frame update, and Dispose removes that subscription and the handlers. Each handler and each
 * frame casts a ray from the player camera through the pointer, which yields the occupied voxel
 * hit (Busy) and the free cell in front of it (Free). Digging spans frames: DigStart raises a
 * flag, UnityUpdate confirms it after a short pause, then BeginDig and ContinueDig time the dig
 * until PopSelectedVoxel removes the block. Clicks and digs set the Forbidden flags, and ApplyHit
 * turns them into popup messages when the hand controller reports a hit.
 */
namespace TelnoFen.VoxelEngine {
    using System;
    using UnityEngine;
    using TelnoFen.Infrastructure;
    using TelnoFen.FX;
    using MagicCraft.Sound;
    using TelnoFen.VoxelEngine.VoxelEffects;
    using TelnoFen.MagicCraft;
    using TelnoFen.MagicCraft.Actors;
    using TelnoFen.MagicCraft.Content;
    using TelnoFen.MagicCraft.Managers;

    public class VoxelInteraction : IDisposable {
        #region Fields

        private SoundManager soundManager_;
        /// <summary>
        /// Gates the build path in HandleClick only; digging is gated separately by allowDig.
        /// </summary>
        public bool allowBuild = true;
        public bool allowDig = true;
        public bool CrackingAvailable = true;
        /// <summary>
        /// In creative mode no loot spawns, durability-0 blocks can be placed and dug, and the
        /// editor, right-click pops and the Q big pop become active.
        /// </summary>
        public bool creativeMode;

        /// <summary>
        /// Master switch checked by DigStart, HandleClick and UnityUpdate.
        /// </summary>
        public bool enabled = true;

        /// <summary>
        /// Key the ray hits in the current dig frame, or (-1,-1,-1) when it hits nothing. It places
        /// the cracks and is the key ContinueDig pops, unlike selectedKey_, which is fixed when
        /// BeginDig starts a dig.
        /// </summary>
        private VoxelKey SelectedKey = new VoxelKey();

        /// <summary>
        /// Starts at 1. A value of 0 means an empty hand, and HandleClick then skips building.
        /// </summary>
        private ushort handArticulId_ = 1;
        public InstrumentInteraction InstrumentInteraction;
        public float rayCastDistance;

        /// <summary>
        /// When true, PopSelectedVoxel spawns no loot and raises VoxelDestroyed instead.
        /// </summary>
        public bool restrictSpawn;
        /// <summary>
        /// Seconds after DigStart before UnityUpdate decides whether the press is a dig. The pause
        /// is longer on mobile.
        /// </summary>
        private float digStartPause = CompileConstants.MOBILE ? 0.3f : 0.01f;
        /// <summary>
        /// Pointer travel, in the units of the pointer positions, beyond which a press is treated
        /// as a drag and the dig is cancelled.
        /// </summary>
        private float digStartDistance = 20f;
        public Island currentIsland;

        private bool isCommonIsland_;
        private bool isOtherPlayerIsland_;
        /// <summary>
        /// Only HandleCursorVisibleChanged sets this: true while the cursor is hidden, or always on
        /// mobile. Until that handler runs it stays false, and no build or dig happens.
        /// </summary>
        private bool allowBuildAndDig_;
        private CameraManager cameraManager_;
        private InputManager inputManager_;
        private Vector3 checkPosition_;

        private bool digging_;

        /// <summary>
        /// False while the press is still inside the digStartPause window; true once UnityUpdate
        /// has accepted it as a dig.
        /// </summary>
        private bool diggingStarted_;
        private float digStartTime;
        private FXManager FXManager_;
        /// <summary>
        /// Set by the hand controller's HitEvent and consumed by the next UnityUpdate through
        /// ApplyHit.
        /// </summary>
        private bool hit;
        /// <summary>
        /// Unscaled time at which the current dig started. ContinueDig measures progress from it.
        /// </summary>
        private float lastDigStartTime_;

        /// <summary>
        /// Null means no dig is in progress, so the next dig frame calls BeginDig.
        /// </summary>
        private VoxelWrap selectedVoxel_;
        private VoxelKey selectedKey_;

        private UnityEvent unityEvent_;
        private VoxelCracks voxelCracks_;
        private VoxelCursor voxelCursor_;

        private VoxelManager voxelManager_;

        // for touch digging
        private Vector2 diggingStartPosition_;
        private PlayerManager playerManager_;
        private PlayerStatus playerStatus_;
        private NGUIManager NGUIManager_;
        private VoxelDebug voxelDebug_;
        /// <summary>
        /// Seconds the current block needs, set by BeginDig. For blocks that cannot be dug it is a
        /// large constant, so the progress never completes.
        /// </summary>
        private float digTime_ = 3f;
       
        private VoxelEditorManager voxelEditorManager_;
        /// <summary>
        /// True in editor builds or any non-mobile build. voxelEditorManager_ exists only then, and
        /// every use of it checks this flag.
        /// </summary>
        private bool voxelEditorEnabled_;
        #endregion
        #region Messaging Flags

        /// <summary>
        /// Each flag records why an action failed. ApplyHit shows the message and resets the flag.
        /// </summary>
        private bool CantDigIndestructableBlock;
        private bool ForbiddenToDigBlock;
        private bool ForbiddenToBuildBlock;
        private bool ForbiddenToBuildBlockHeight;
        private readonly Color MessageColor1 = new Color(1.0f, 0.3f, 0.0f);

        #endregion

        /// <summary>
        /// Needs every listed singleton to be registered already. The island type is read from
        /// GameState once here and never refreshed.
        /// </summary>
        public VoxelInteraction(Island currentIsland, VoxelManager voxelManager) {
            voxelManager_ = voxelManager;
            this.currentIsland = currentIsland;
            SingletonManager.Get(out unityEvent_);
            SingletonManager.Get(out cameraManager_);
            SingletonManager.Get(out inputManager_);
            SingletonManager.Get(out FXManager_);
            SingletonManager.Get(out playerStatus_);
            SingletonManager.Get(out NGUIManager_);
            SingletonManager.Get(out voxelDebug_);
            SingletonManager.Get(out soundManager_);

            var gameState = SingletonManager.Get<MagicCraft.GameStates.GameState>();
            isOtherPlayerIsland_ = gameState.type == MagicCraft.GameStates.GameStateType.OtherPlayerIsland;
            isCommonIsland_ = gameState.type == MagicCraft.GameStates.GameStateType.CommonIsland;

            allowBuild = allowDig = true;
            // Voxel raycasts measure from the player camera.
            voxelManager_.Settings.reaycastCamera = cameraManager_.PlayerCamera;
            voxelManager_.BlockLogic.SetVoxelInteraction(this);
            var cursor = SingletonManager.Get<CursorManager>();
            // Subscribing before the hide request lets allowBuildAndDig_ follow the cursor state
            // from then on.
            cursor.VisibleChanged += HandleCursorVisibleChanged;
            cursor.SetVisiblePlease(this, false);
            playerManager_ = SingletonManager.Get<PlayerManager>();
         
            this.handController = playerManager_.PlayerController.handController;
            // The hit animation reports back through HitHappened. Dispose removes this
            // subscription.
            this.handController.HitEvent += HitHappened;
            voxelManager_.BlockLogic.SetHandController(this.handController);
            this.InstrumentInteraction = new InstrumentInteraction();
            // The block cursor exists only off mobile, and every call on voxelCursor_ is guarded
            // by the same check.
            if (!CompileConstants.MOBILE) {
                voxelCursor_ = new VoxelCursor();
            }

            voxelCracks_ = new VoxelCracks();

            LootManager = new LootManager();

            
            this.creativeMode = false;
            // Bounds every ray this class casts.
            rayCastDistance = ContentMap.ClientSettings.InteractionDistance;
            this.voxelEditorEnabled_ = CompileConstants.EDITOR || !CompileConstants.MOBILE;
            if (this.voxelEditorEnabled_)
            {
                this.voxelEditorManager_ = new VoxelEditorManager(this);
            }
        }

        public event EventHandler<InteractiveVoxelArgs> InteractiveVoxelAdded;
        public event EventHandler<InteractiveVoxelArgs> InteractiveVoxelClicked;
        public event EventHandler<InteractiveVoxelArgs> InteractiveVoxelRemoved;
        public event EventHandler<VoxelDestroyArgs> VoxelDestroyed;

        public event EventHandler<VoxelEventArgs> VoxelValueChanged;
        public event EventHandler<VoxelEventArgs> HandItemChanged;
        public HandController handController { get; private set; }
        public LootManager LootManager { get; private set; }

        public ushort HandArticulId {
            get { return handArticulId_; }

            set {
                // Status and HandItemChanged update only when the value really changes, and
                // HandItemChanged is raised only on the common island.
                if (handArticulId_ != value) {
                    handArticulId_ = value;
                    playerStatus_.handArtikul = handArticulId_;


                    if (isCommonIsland_ && HandItemChanged != null) {
                        var args = new VoxelEventArgs();
                        args.Update(handArticulId_);
                        HandItemChanged(this, args);
                    }
                }
                    // Runs on every assignment, even one with the same value. The next dig frame
                    // therefore calls BeginDig again, and the dig time is recomputed for the new
                    // tool.
                    selectedVoxel_ = null;
            }
        }

        private bool Digging {
            get { return digging_; }

            // Mirrors the flag into playerStatus_ so other systems see the dig state.
            set {
                digging_ = value;
                playerStatus_.isDigging = digging_;
            }
        }

        /// <summary>
        /// Clears both flags, so the next UnityUpdate takes the not-digging branch: it drops the
        /// selection, stops the hit and hides the cracks.
        /// </summary>
        public void DigEnd(object sender, InputEventArgs e) {
            Digging = false;
            diggingStarted_ = false;
        }

        public void DigStart(object sender, InputEventArgs e) {
            VoxelEventArgs Busy;
            VoxelEventArgs Free;
            Vector3 point;
            VoxelRayCastWrap(inputManager_.Target, out Free, out Busy, out point);
            
            // Blocks weak enough to break in one blow are removed at once. The result is ignored,
            // so the timed dig below is still armed.
            if (enabled) TryInstantDig(Busy);

            // Digging starts only when all gates allow it, and diggingStarted_ stays false until
            // UnityUpdate confirms the press.
            Digging = enabled && allowDig && allowBuildAndDig_;
            diggingStarted_ = false;
            // UnityUpdate compares this position and time against the pause and distance
            // thresholds.
            diggingStartPosition_ = e.pointerPosition;
            digStartTime = Time.unscaledTime;
        }

        public void Dispose() {
            // Drops every VoxelValueChanged subscriber, then undoes the three subscriptions made
            // by the constructor and Start.
            VoxelValueChanged = null;
            unityEvent_.Unsubscribe(UnityEventType.Update, UnityUpdate);
            SingletonManager.Get<CursorManager>().VisibleChanged -= HandleCursorVisibleChanged;
            this.handController.HitEvent -= HitHappened;
        }

        public void HandleClick(object sender, InputEventArgs args) {
            if (enabled) {
                VoxelEventArgs Busy;
                VoxelEventArgs Free;
                Vector3 point;
                byte side;
                // The side of the hit face is needed here because building attaches to that face.
                VoxelRayCastWrap(inputManager_.Target, out Free, out Busy, out point, out side);
                
                // In creative mode the editor handles the click first, and a true result consumes
                // it.
                if (creativeMode && this.voxelEditorEnabled_ && this.voxelEditorManager_.HandleClick(Busy)) {
                    return;
                }

                // A click on a block placed from a Building artikul raises InteractiveVoxelClicked
                // instead of building.
                if (Busy != null && Busy.Voxel != null && Busy.Voxel.Value != 0 && InteractiveVoxelClicked != null) {
                    var ar = InteractiveArtikul(Busy.Voxel.Value);
                    if (ar != null) {

                        Busy.Update((ushort)ar.id);
                        InteractiveVoxelClicked(
                            this,
                              new InteractiveVoxelArgs(
                                    Busy.GlobalKey.ToPositionId(),
                                    ar.building_id,
                                    Busy.GlobalKey
                                )
                            );

                        // Marks the input as consumed for other handlers.
                        args.used = true;
                        return;
                    }
                }

                // Every click that reaches this point plays one hit. Its HitEvent lets ApplyHit
                // show any flag set below.
                this.handController.SingleHit();

                // Clearing the flags means only this click's outcome produces a message.
                ForbiddenToBuildBlockHeight = false;
                ForbiddenToBuildBlock = false;
                ForbiddenToDigBlock = false;

                if (allowBuild && allowBuildAndDig_ &&
                    HandArticulId != 0 && !voxelManager_.lockChanges) {
                    var articul = ContentMap.Artikuls[HandArticulId];
                    var id = articul.voxel_id;
                    // An artikul without a voxel_id cannot be placed.
                    if (id == 0) {
                        return;
                    }
                    var instrument = ContentMap.Voxels[id];
                    // Blocks with durability 0 can be placed only in creative mode.
                    if (instrument.durability > 0 || creativeMode) {
                        var voxelId = (ushort)(articul.voxel_id);
                        if (Free != null) {
                            if (Free.Voxel != null)
                            {
                                // Placing needs an island that allows building, one that is not
                                // another player's, and permission at the target cell.
                                if (!currentIsland.CanBuild || isOtherPlayerIsland_ || !currentIsland.IsAllowChange(Free.GlobalKey)) {
                                    ForbiddenToBuildBlock = true;
                                    return;
                                } else {
                                    // The block logic can still veto placement against the hit
                                    // block and face.
                                    if (!voxelManager_.BlockLogic.CanBuildBlock(voxelId, Free.GlobalKey, Busy.GlobalKey, side))
                                        return;
                                }
                                // The target chunk must be Rendered before it can be changed.
                                // Otherwise only a warning is logged, and the height flag is set
                                // when y is 255 or more.
                                if (Free.Voxel == null || Free.Voxel.parent == null ||
                                    !Free.Voxel.parent.Is(ChunkState.Rendered, false)) {
                                    if (Free.GlobalKey.y >= 255) {
                                        ForbiddenToBuildBlockHeight = true;
                                    }

                                    Log.Warning("Unable to change voxel - chunk not Rendered! " +
                                        Free.Voxel.parent);
                                } else {
                                    // Builds the block from the camera position and the exact hit
                                    // point, and returns whether it was placed.
                                    if (voxelManager_.BlockLogic.BuildVoxelLogic(Free, Busy, voxelId, side, cameraManager_.PlayerCamera.transform.position, point)) {
                                        // Only Building artikuls with a building_id announce the
                                        // new block as interactive.
                                        if (InteractiveVoxelAdded != null
                                            && articul.building_id != 0 && articul.type_id == ArtikulTypeId.Building)
                                            InteractiveVoxelAdded(
                                                this,
                                                new InteractiveVoxelArgs(
                                                    Free.GlobalKey.ToPositionId(),
                                                    articul.building_id,
                                                    Free.GlobalKey
                                                    )
                                                );

                                        args.used = true;
                                    }
                                }


                            }
                        }
                    }
                }
            }
        }

        private bool TryInstantDig(VoxelEventArgs VoxelFull) {
            var insta = false;
            if (VoxelFull == null || VoxelFull.Voxel == null) {
                return insta;
            }
            var voxel = ContentMap.Voxels[VoxelFull.Voxel.Value];
            // Instant break: durability is positive and at most the default damage. For example,
            // durability 3 with defaultDamage 5 breaks at once, while durability 0
            // (indestructible) never does.
            if (voxel.durability > 0 && voxel.durability <= ContentMap.VoxelSettings.defaultDamage /* instant break */
                && allowDig && allowBuildAndDig_) {
                if (this.AllowDigThisIsland(VoxelFull.GlobalKey)) {
                    PopSelectedVoxel(VoxelFull.GlobalKey, VoxelFull.Voxel, true, true);
                } else {
                    // The dig is refused, but the hit below still plays, so ApplyHit reports the
                    // forbidden message.
                    this.ForbiddenToDigBlock = true;
                }
                this.handController.SingleHit();

                insta = true;
            }
            return insta;
        }

        public void SendVoxelValueChanged(VoxelEventArgs voxel) {
            if (VoxelValueChanged != null)
                VoxelValueChanged(this, voxel);
        }

        /// <summary>
        /// The first content entry of the block value with a building_id and type_id 2, or null.
        /// </summary>
        private static ArtikulsEntries InteractiveArtikul(ushort value) {
            // Linear scan over every artikul on each call. With several matches, the first in
            // enumeration order wins.
            foreach (var ar in ContentMap.Artikuls.Values)
                if (ar.voxel_id != 0 && ar.voxel_id == value && ar.building_id != 0 && ar.type_id == ArtikulTypeId.Building)
                    return ar;
            return null;
        }

        public void PopSelectedVoxel(VoxelKey GlobalKey, VoxelWrap voxel,
            bool particle = true, bool update = true) {
            if (particle) {
                // Effects are placed at the centre of the block, which is the key plus half a
                // unit.
                MakeEffects(GlobalKey.ToVector3() + Vector3.one * 0.5f, voxel.Value, true);
            }

            // Loot spawns only outside creative mode and when spawning is not restricted.
            if (!creativeMode && !this.restrictSpawn) {
                ushort lootId = MagicCraft.Logic.LootLogic.GetLootArtikul(voxel.Value);
                this.LootManager.SpawnLoot(lootId, GlobalKey.ToVector3() + Vector3.one * 0.5f, null, GlobalKey, 1, false, false);
            }

            // Converts the global key to chunk-local. For example, with a ChunkSize of 16, global
            // (35,4,18) in chunk (2,0,1) gives local (3,4,2).
            VoxelKey voxelKey = GlobalKey - voxel.parent.ChunkKey * voxelManager_.Settings.ChunkSize;
            // Listeners are told before the cell is cleared.
            if (InteractiveVoxelRemoved != null) {
                var ar = InteractiveArtikul(voxel.Value);
                if (ar != null)
                    InteractiveVoxelRemoved(this, new InteractiveVoxelArgs(GlobalKey.ToPositionId(), ar.building_id, GlobalKey));
            }
            // The local key is flattened into the index that SetVoxel expects.
            int id = VoxelMath.KeyToIndexHex(voxelKey);
            // With update false the chunk is not rebuilt per voxel. BigPopSelectedVoxel passes
            // true for the centre block and for blocks of other chunks, so each chunk is rebuilt.
            voxel.parent.SetVoxel(id, 0, true, update); // If Update==False - used for big pops only

            // VoxelDestroyed replaces loot spawning when restrictSpawn is set.
            if (VoxelDestroyed != null && this.restrictSpawn) {
                VoxelDestroyed(this, new VoxelDestroyArgs(GlobalKey));
            }
        }

        internal void HandleButtonReleased(object sender, InputEventArgs e) {
        }

        /// <summary>
        /// Outside creative mode only logs the free cell under the pointer; in creative mode it
        /// removes the block that was hit.
        /// </summary>
        internal void HandleMouseRightClick(object sender, InputEventArgs e) {
            VoxelEventArgs Busy;
            VoxelEventArgs Free;
            Vector3 point;
            VoxelRayCastWrap(inputManager_.Target, out Free, out Busy, out point);

            if (!this.creativeMode) {
                if (Free == null) {
                    Log.Info("Null voxel raycast!");
                } else if (Free.Voxel == null) {
                    Log.Info("Null voxel at " + Free.GlobalKey.ToString());
                } else {
                    Log.Info(Free.Voxel.ToString(true));
                }
            }
            else 
                if (Busy != null && Busy.Voxel != null && Busy.Voxel.Value != 0) {
                PopSelectedVoxel(Busy.GlobalKey, Busy.Voxel);
            }
        }

        /// <summary>
        /// Must follow construction, because without it UnityUpdate never runs and no dig
        /// progresses.
        /// </summary>
        internal void Start()
        {
            unityEvent_.Subscribe(UnityEventType.Update, UnityUpdate);
            LootManager.SpawnInitialLootItems();
        }

        /// <summary>
        /// Digging needs an island that allows it, one that is not another player's, and permission
        /// at that key.
        /// </summary>
        private bool AllowDigThisIsland(VoxelKey GlobalKey) {
            return currentIsland.CanDig && !isOtherPlayerIsland_ &&
                                 currentIsland.IsAllowChange(GlobalKey);
        }
        private void BeginDig(VoxelEventArgs VoxelFull, VoxelEventArgs VoxelFree) {
            // selectedKey_ is kept so that ContinueDig can notice when the player looks at a
            // different block.
            selectedVoxel_ = VoxelFull.Voxel;
            selectedKey_ = VoxelFull.GlobalKey;

            if (selectedVoxel_ != null) {
                var voxel = ContentMap.Voxels[selectedVoxel_.Value];

                CantDigIndestructableBlock = false;

                // A block that cannot be dug, outside creative mode, gets an effectively endless
                // dig time. The hand still swings, so ApplyHit shows the indestructible message.
                if (voxel.durability == 0 && !creativeMode) {
                    digTime_ = 315360000f;
                    CantDigIndestructableBlock = true;
                    this.handController.StartHit();
                } else {
                    
                    // Dig time depends on the block and on the held artikul.
                    digTime_ = this.InstrumentInteraction.GetDigTime(selectedVoxel_.Value, this.HandArticulId);
                    
                    ForbiddenToBuildBlock = false;
                    ForbiddenToDigBlock = false;

                    // Resetting the start time here makes progress begin from zero for each new
                    // block.
                    lastDigStartTime_ = Time.unscaledTime;

                    if (AllowDigThisIsland(VoxelFull.GlobalKey)) {
                        VoxelData data;
                        voxelManager_.Settings.GetVoxelData(selectedVoxel_.Value, out data);
                        // Cracks are drawn unless the block's data sets NoCracks. Missing data
                        // still gets cracks.
                        if (data == null || !data.NoCracks) {
                            voxelCracks_.Set(SelectedKey, voxel.model_id, selectedVoxel_.Rotation);
                            if (voxelCracks_.SharedMaterial != null) {
                                // Starting value for the crack shader. ContinueDig lowers it
                                // toward 0.01 as the dig progresses.
                                voxelCracks_.SharedMaterial.SetFloat("_Step", 9.99f);
                            }
                        }        
                    } else {
                        // A refused dig also never completes, and the flag shows the forbidden
                        // message on the next hit.
                        digTime_ = 315360000f;
                        ForbiddenToDigBlock = true;
                    }

                    this.handController.StartHit();
                }
            }
        }

        /// <summary>
        /// Removes every non-empty block in the 5x5x5 cube around source, up to 125 cells, without
        /// particles.
        /// </summary>
        private void BigPopSelectedVoxel(VoxelKey source) {
            VoxelKey st = new VoxelKey(source.x - 2, source.y - 2, source.z - 2);
            VoxelKey en = new VoxelKey(source.x + 2, source.y + 2, source.z + 2);

            // One pooled wrapper is refilled for each cell, so PopSelectedVoxel must not keep it.
            // It is released after the loop.
            VoxelWrap vox = VoxelWrap.Get();
            // Shifting by 4 divides by 16 and rounds down, negatives included, which gives the
            // chunk holding source.
            VoxelChunk centre = voxelManager_.GetChunk(source.x >> 4, source.y >> 4, source.z >> 4);
            for (VoxelKey xyz = st; xyz.y <= en.y; ++xyz.y)
                for (xyz.z = st.z; xyz.z <= en.z; ++xyz.z)
                    for (xyz.x = st.x; xyz.x <= en.x; ++xyz.x) {
                        voxelManager_.GetVoxel(vox, xyz);
                        if (vox != null && vox.Value != 0)
                            PopSelectedVoxel(xyz, vox, false, (xyz.Equals(source) || vox.parent != centre) && vox.parent.Interactable);
                    }
            VoxelWrap.Release(vox);
        }

        /// <summary>
        /// Lookat some voxel that currently being dig, so continue to dig?
        /// </summary>
        /// <param name="VoxelFull"></param>
        /// <param name="VoxelFree"></param>
        private void ContinueDig(VoxelEventArgs VoxelFull, VoxelEventArgs VoxelFree, Vector3 point) {
            // Progress is elapsed time over required time. For example, with digTime_ of 2 and 1
            // second elapsed, digModifyer is 0.5.
            var diggingTime = Time.unscaledTime - lastDigStartTime_;
            
            var digModifyer = diggingTime / digTime_;

            // Looking at another block restarts the timer and clears the selection, so the next
            // frame calls BeginDig for the new target.
            if (!selectedKey_.Equals(VoxelFull.GlobalKey)) {
                lastDigStartTime_ = Time.unscaledTime;
                voxelCracks_.Hide();
                selectedVoxel_ = null;
                this.handController.StopHit();
            } else {
                if (digModifyer >= 1.0f) {
                    voxelCracks_.Hide();

                    // A value of 0 means the block is already gone, so only the cursor is hidden.
                    if (VoxelFull.Voxel.Value != 0) {
                        PopSelectedVoxel(SelectedKey, VoxelFull.Voxel);
                    }
                    else if (!CompileConstants.MOBILE) {
                        this.voxelCursor_.SetVisible(false);
                    }

                    selectedVoxel_ = null;
                    this.handController.StopHit();

                } else {
                    if (voxelCracks_.SharedMaterial != null) {
                        // Cracks deepen with progress. At 0.5 progress the step is 10 - 0.5 * 9.99
                        // = 5.005.
                        voxelCracks_.SharedMaterial.SetFloat("_Step", 10.0f - digModifyer * 9.99f);
                       
                    }
                }
            }
        }

        private void HandleCursorVisibleChanged(object sender, BoolEventArguments e) {
            // Building and digging are allowed while the cursor is hidden, and always on mobile.
            allowBuildAndDig_ = (!e.Value || CompileConstants.MOBILE);
        }

        private void HitHappened(object sender, EventArgs args) {
            
            // Only a flag is set here. The work happens in UnityUpdate with that frame's ray.
            hit = true;
        }

        private void ApplyHit(VoxelEventArgs VoxelFull, Vector3 point) {
            // The flag is cleared even when the ray misses. The Forbidden flags then stay set
            // until a later hit on a block.
            hit = false;

            if (VoxelFull != null && VoxelFull.Voxel != null) {
                    string digMessage = string.Empty;
                    string buildMessage = string.Empty;

                // Message keys are chosen in priority order: another player's island, a private
                // island, a PVP island that splits on CanDig. Any other island leaves the keys
                // empty.
                if (isOtherPlayerIsland_) {
                    digMessage = "Message_DigForbidden_Lobby";
                    buildMessage = "Message_BuildForbidden_Lobby";
                      
                }
                else if (currentIsland.IsPrivateIsland) {
                    digMessage = "Message_DigForbidden_Private";
                    buildMessage = "Message_BuildForbidden_Private";
                } else if (currentIsland.IsPVPIsland) {
                    if (currentIsland.CanDig) {
                        digMessage = "Message_DigForbidden";
                        buildMessage = "Message_BuildForbidden";
                    } else {
                        digMessage = "Message_DigForbidden_Lobby";
                        buildMessage = "Message_BuildForbidden_Lobby";
                    }
                }

                        if (ForbiddenToDigBlock)
                        {
                            LocalizedMessage(digMessage, MessageColor1);
                        }
                        if (ForbiddenToBuildBlock)
                        {
                            LocalizedMessage(buildMessage, MessageColor1);
                        }

                        if (ForbiddenToBuildBlockHeight)
                        {
                            LocalizedMessage("Message_BuildForbidden_Height", MessageColor1);
                        }

                        if (CantDigIndestructableBlock)
                        {
                            LocalizedMessage("Message_BlockIndestructable", MessageColor1);
                        }

                        // Resetting after display shows each message once per hit.
                        ForbiddenToBuildBlock = false;
                        ForbiddenToDigBlock = false;
                        ForbiddenToBuildBlockHeight = false;
                        CantDigIndestructableBlock = false;


                // Small effects at the exact hit point, unlike the full-size effects of a pop.
                MakeEffects(point, VoxelFull.Voxel.Value, false);
            }
        }
        private void LocalizedMessage(string key, Color color)
        {
            this.NGUIManager_.SetPopUpMessage(Localisations.Get(key), color);
        }
        private void MakeEffects(Vector3 point, ushort block, bool size) {
            // Air (0) has no particles or sound.
            if (block == 0) {
                return;
            }

            VoxelData data;
            voxelManager_.Settings.GetVoxelData(block, out data);

            Vector2 uv = Vector2.zero;

            if (data != null) {
                // The first texture UV tints the particles.
                uv = data.TexUVs[0].uv;

                if (block == 11) // Monolith voxel
                {
                    uv = data.TexUVs[2].uv;
                }
            }

            // size is true for pops and false for plain hits.
            FXManager_.ParticleController.Emit(point, size, uv);

            // Falls back to sound group 2 when the block has no data or no positive soundGroup.
            int soundGroup = 0;
            if (data != null && data.soundGroup > 0) {
                soundGroup = data.soundGroup;
            } else { soundGroup = 2; }


            soundManager_.PlaySound(point, soundGroup);
        }

        private void UnityUpdate() {
            // The editor updates every frame in creative mode, before the enabled check.
            if (creativeMode && this.voxelEditorEnabled_)
            {
                this.voxelEditorManager_.update();
            }

            // The hand rotation follows the view even when interaction is disabled.
            this.handController.UpdateRotation();
            if (enabled && allowDig 
                && allowBuildAndDig_
                ) {
                VoxelEventArgs Busy;
                VoxelEventArgs Free;
                Vector3 point;
                VoxelRayCastWrap(inputManager_.Target, out Free, out Busy, out point);

                // A pending hit is applied against this frame's ray.
                if (hit) {
                    ApplyHit(Busy, point);
                }

                if (Digging) {
                    if (!diggingStarted_) {
                        // After the pause, a pointer that stayed within digStartDistance confirms
                        // the dig. For example, on desktop after 0.01 s, a move of 5 confirms
                        // while a move of 25 cancels it as a drag.
                        if (Time.unscaledTime - digStartTime > digStartPause) {
                            if (Vector2.Distance(diggingStartPosition_, inputManager_.PointerPosition) < digStartDistance) {
                                diggingStarted_ = true;
                            } else {
                                Digging = false;
                            }
                        }
                    } else {
                        if (Busy != null) {
                            SelectedKey = Busy.GlobalKey;
                        }
                        else {
                            SelectedKey.Set(-1, -1, -1);
                        }
                        // Only blocks in interactable chunks can be dug. Otherwise the swing stops
                        // but the selection is kept.
                        if (Busy != null && Busy.Voxel != null && Busy.Voxel.parent.Interactable) {
                            if (selectedVoxel_ == null) {
                                BeginDig(Busy, Free);
                            }
                            else {
                                ContinueDig(Busy, Free, point);
                            }
                        }
                        else {
                            this.handController.StopHit();
                        }
                    }

                }
                else {
                    // Not digging: drop the selection, stop the swing and hide the cracks.
                    selectedVoxel_ = null;
                    this.handController.StopHit();
                    voxelCracks_.Hide();
                }


                if (Busy == null) {
                    if (!CompileConstants.MOBILE) {
                        this.voxelCursor_.SetVisible(false);
                    }

                    voxelCracks_.Hide();
                }
                else
                {
                    if (!CompileConstants.MOBILE) {
                        this.voxelCursor_.Set(Busy.GlobalKey);
                        VoxelsEntries voxelEntry = null;
                            // Content may lack an entry for the value, so the lookup is guarded.
                            if (Busy.Voxel != null && ContentMap.Voxels.ContainsKey(Busy.Voxel.Value))
                            {
                                voxelEntry = ContentMap.Voxels[Busy.Voxel.Value];
                            }
                            else
                            {
                                voxelEntry = null;
                            }
                            // The cursor is hidden over durability-0 blocks and shown when no
                            // entry exists.
                            this.voxelCursor_.SetVisible(voxelEntry != null ? voxelEntry.durability != 0 : true);
                        if (Input.GetKeyDown(KeyCode.V) && voxelEntry != null)
                        {
                            // V steps through 24 orientations, wrapping 23 to 0, and the chunk is
                            // queued for a remesh to show the change.
                            Busy.Voxel.Rotation = (byte)((Busy.Voxel.Rotation +1) % 24);
                            Busy.Voxel.parent.UpdateState(ChunkState.Remesh);
                        }
                    }

                    // While Q is held in creative mode, a big pop runs every frame.
                    if (creativeMode && Input.GetKey(KeyCode.Q) && Busy.Voxel != null && Busy.Voxel.Value != 0) {
                        BigPopSelectedVoxel(Busy.GlobalKey);
                    }
                }
            }
        }
       
        /// <summary>
        /// Overload for callers that do not need the hit face.
        /// </summary>
        private void VoxelRayCastWrap(Vector3 screenPosition, out VoxelEventArgs Free,
            out VoxelEventArgs Busy, out Vector3 point) {
            byte side;
            VoxelRayCastWrap(screenPosition, out Free, out Busy, out point, out side);
        }

        private void VoxelRayCastWrap(Vector3 screenPosition, out VoxelEventArgs Free,
            out VoxelEventArgs Busy, out Vector3 point, out byte side) {
            // Only the direction is taken from the screen ray. The origin is the camera's
            // position.
            Vector3 direction = cameraManager_.PlayerCamera.ScreenPointToRay(screenPosition).direction;
            voxelManager_.worker.VoxelRaycast(
                cameraManager_.PlayerCamera.transform.position, direction,
                rayCastDistance, out Free, out Busy, out point, out side);

            // Mirrors the looked-at block into the debug display, or clears it on a miss.
            if (Busy != null) {
                voxelDebug_.LookAtVoxel = Busy.GlobalKey;
                voxelDebug_.look = true;
            }
            else {
                voxelDebug_.look = false;
            }
        }
    }
}
