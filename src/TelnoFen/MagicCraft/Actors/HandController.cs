/*
 * Drives the first-person arm and held item that only the weapon camera draws. The constructor
 * builds a hierarchy under the weapon camera: Holder carries the idle sway and the switch dip,
 * AnimHand carries the arm model, AnimItem carries the voxel anchors, and AnimTool carries tool
 * and sprite views; it then builds the DOTween sequences. The hit sequence loops while StartHit is
 * in effect and raises HitEvent partway through each swing. UpdateHandItem plays a lowering dip
 * whose midpoint callback swaps the held view. UpdateRotation reads key-down and key-up state, so
 * it must be called every frame; holding G lets pointer input turn a held voxel in 90 degree
 * steps.
 */
using System;
using DG.Tweening;
using UnityEngine;
using TelnoFen.VoxelEngine;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Content;
using SpawnerInstrument;

namespace TelnoFen.MagicCraft.Actors
{
    public class HandController
    {
        /// <summary>
        /// Time base in seconds for the hit sequence, read when MakeSequences builds it in the
        /// constructor.
        /// </summary>
        public float HitDuration = 0.3f;
        public float SwitchDuration = 0.2f;
        public float RotationCoeff = 0.3f;

        public bool DebugRotation = false;
        /// <summary>
        /// Taken from the creative-mode setting; when true the voxel rotation objects are left at
        /// the scene root instead of under the voxel anchor.
        /// </summary>
        public bool RotatebleVoxel = false;

        public event EventHandler HitEvent;

        private GameObject AnimHand;
        private GameObject AnimItem;
        private GameObject AnimTool;
        private GameObject Holder;
        private GameObject HandModel;
        private GameObject Hold;
        private GameObject voxelPosition_;
        private GameObject voxelRotation_;
        private GameObject invisibleRotation_;
        private GameObject voxelView_;
        private InstrumentView instrumentView_;
        private ArtikulView articulView_;
        private InputManager inputManager_;
        private PlayerController playerController_;
        private CameraManager cameraManager_;
        /// <summary>
        /// True between a successful TryBeginRotation and TryEndingRotation; gates the rotation
        /// step in UpdateRotation.
        /// </summary>
        private bool RotateVoxelInHand;
        /// <summary>
        /// One reusable args object for the keyboard-driven rotation calls.
        /// </summary>
        private InputEventArgs inputEventArgsBlank_;

        private Sequence hitSequence_;
        private Sequence switchSequence_;
        private Sequence shakingSequence_;

        /// <summary>
        /// Sway phase driven from -1 to 1 by the shaking tween; HandShakingDampher scales sway
        /// between 0 and 1 during a hit, and HandShakingPower 0 means no sway.
        /// </summary>
        private float HandShaking;
        private float HandShakingDampher = 1;
        public float HandShakingPower = 0;
        /// <summary>
        /// NewArticul is the requested item; oldArticul starts at -1 so the first switch always
        /// builds a view.
        /// </summary>
        private int NewArticul;
        /// <summary>
        /// When true, the looping hit sequence pauses at the end of its current cycle.
        /// </summary>
        private bool stopHit_ = true;
        private int oldArticul = -1;

        public HandController(CameraManager manager, PlayerController controller)
        {
            RotatebleVoxel = SingletonManager.Get<VoxelManager>().Settings.creativeMode;

            SingletonManager.Get(out inputManager_);
            cameraManager_ = manager;
            playerController_ = controller;
            //================================================================
            Holder = new GameObject("Holder");
            var holder = Holder.transform;
            // Parenting to the weapon camera keeps the whole arm fixed in view space.
            holder.SetParent(cameraManager_.WeaponCamera.transform);
            holder.localPosition = Vector3.zero;
            holder.localRotation = Quaternion.identity;
            holder.localScale = Vector3.one;
            Holder.layer = GameConstants.WEAPON_LAYER;
            //================================================================
            AnimHand = new GameObject("Anim.Hand");
            var hand = AnimHand.transform;
            hand.SetParent(Holder.transform);
            hand.localPosition = new Vector3(0.175f, -0.3f, 0.3f);
            // AnimHand's rest rotation; the hit tween returns it to this same (-50, 0, -30).
            hand.localRotation = Quaternion.Euler(-50, 0, -30);
            hand.localScale = Vector3.one;
            AnimHand.layer = GameConstants.WEAPON_LAYER;
            //================================================================
            var handObject = Resources.Load("Arm");

            HandModel = GameObject.Instantiate(handObject) as GameObject;
            var item = HandModel.transform;
            item.SetParent(AnimHand.transform);
            item.localPosition = new Vector3(0.0f, 0.0f, -0.1f);
            item.localRotation = Quaternion.Euler(-90, -180, 0);
            item.localScale = new Vector3(0.4f, 0.6f, 0.4f);
            HandModel.layer = GameConstants.WEAPON_LAYER;
            //================================================================
            AnimItem = new GameObject("Anim.Item");
            var animitem = AnimItem.transform;
            animitem.SetParent(Holder.transform);
            animitem.localPosition = Vector3.zero;
            animitem.localRotation = Quaternion.identity;
            animitem.localScale = Vector3.one;
            AnimItem.layer = GameConstants.WEAPON_LAYER;
            //================================================================
            voxelPosition_ = new GameObject("Voxel Position");
            voxelPosition_.transform.SetParent(AnimItem.transform);
            voxelPosition_.transform.localPosition = new Vector3(0.5f, -0.55f, 1.2f);
            voxelPosition_.transform.localRotation = Quaternion.Euler(0, -50, 0);
            voxelPosition_.transform.localScale = Vector3.one * 0.4f;
            voxelPosition_.AddComponent<BoxCollider>();
            voxelPosition_.layer = GameConstants.WEAPON_LAYER;

            voxelRotation_ = new GameObject("Voxel Rotation");
            // Unparented when rotatable, so the rotation is not inherited from the anchor;
            // UpdateRotation then copies the anchor's world position each frame.
            if (!RotatebleVoxel)
            {
                voxelRotation_.transform.SetParent(voxelPosition_.transform);
                voxelRotation_.transform.localPosition = Vector3.zero;
                voxelRotation_.transform.localRotation = Quaternion.identity;
                voxelRotation_.transform.localScale = Vector3.one;
            }
            else
            {
                voxelRotation_.transform.localScale = Vector3.one * 0.6f;
            }
            voxelRotation_.layer = GameConstants.WEAPON_LAYER;

            // With DebugRotation a visible cube shows the unsnapped rotation; its primitive
            // collider is removed below.
            if (DebugRotation)
            {
                invisibleRotation_ = GameObject.CreatePrimitive(PrimitiveType.Cube);
                invisibleRotation_.name = "Invisible Rotation";
            }
            else
            {
                invisibleRotation_ = new GameObject("Invisible Rotation");
            }
            if (!RotatebleVoxel)
            {
                invisibleRotation_.transform.SetParent(voxelPosition_.transform);
                invisibleRotation_.transform.localPosition = Vector3.one * 0.5f;
                invisibleRotation_.transform.rotation = Quaternion.identity;
                invisibleRotation_.transform.localScale = Vector3.one * 1f;
            }
            else
            {
                invisibleRotation_.transform.localScale = Vector3.one * 0.12f;
            }
            GameObject.Destroy(invisibleRotation_.GetComponent<BoxCollider>());
            invisibleRotation_.layer = GameConstants.WEAPON_LAYER;
            //================================================================
            AnimTool = new GameObject("Anim.Tool");
            var tool = AnimTool.transform;
            tool.SetParent(Holder.transform);
            tool.localPosition = new Vector3(0.8f, -0.9f, 1.2f);
            tool.localRotation = Quaternion.identity;
            tool.localScale = Vector3.one;
            AnimTool.layer = GameConstants.WEAPON_LAYER;
            //==========================================================
            cameraManager_.WeaponCamera.cullingMask = (1 << GameConstants.WEAPON_LAYER);
            cameraManager_.WeaponCamera.clearFlags = CameraClearFlags.Depth;
            //==========================================================
            MakeSequences();
        }

        /// <summary>
        /// Starts rotation only for items whose voxel has bit 3 set in logic_flags, e.g. flags 12
        /// gives (12 &gt;&gt; 3) &amp; 1 = 1; unknown artikuls or voxels return quietly.
        /// </summary>
        public void TryBeginRotation(object sender, InputEventArgs args)
        {
            ArtikulsEntries artikul;
            if (!ContentMap.Artikuls.TryGetValue(NewArticul, out artikul)) return;

            VoxelsEntries voxel;
            if (!ContentMap.Voxels.TryGetValue(artikul.voxel_id, out voxel)) return;

            if ((voxel.logic_flags >> 3 & 1) != 0)
            {
                // Marks the input as consumed and turns off camera look so pointer movement
                // rotates the voxel instead.
                args.used = true;
                RotateVoxelInHand = true;
                playerController_.CamControlEnabled = false;
            }

        }

        /// <summary>
        /// Always restores camera control, even when no rotation was active.
        /// </summary>
        public void TryEndingRotation(object sender, InputEventArgs args)
        {
            if (RotateVoxelInHand)
            {
                args.used = true;
                // Resyncs the free rotation to the shown one so the next drag starts from the
                // snapped orientation.
                invisibleRotation_.transform.rotation = voxelRotation_.transform.localRotation;
            }
            RotateVoxelInHand = false;
            playerController_.CamControlEnabled = true;
        }

        public void UpdateRotation()
        {
            if (inputEventArgsBlank_ == null)
                inputEventArgsBlank_ = new InputEventArgs();

            if (Input.GetKeyDown(KeyCode.G))
            {
                TryBeginRotation(null, inputEventArgsBlank_);
            }

            if (Input.GetKeyUp(KeyCode.G))
            {
                TryEndingRotation(null, inputEventArgsBlank_);
            }

            // Tracks the anchor's world position every frame, which matters when voxelRotation_ is
            // unparented.
            voxelRotation_.transform.position = voxelPosition_.transform.position;
            if (DebugRotation) invisibleRotation_.transform.position = voxelPosition_.transform.position;
            if (RotateVoxelInHand)
            {
                if (RotatebleVoxel)
                {
                    voxelRotation_.transform.position = voxelPosition_.transform.position + voxelPosition_.transform.up * 0.1f;
                }

                // invisibleRotation_ accumulates raw rotation about the camera's up and right
                // axes; only its snapped copy is shown.
                var rotate = inputManager_.GetRotate() * 10;
                invisibleRotation_.transform.Rotate(cameraManager_.PlayerCamera.transform.up, rotate.x);
                invisibleRotation_.transform.Rotate(cameraManager_.PlayerCamera.transform.right, rotate.y);
                Vector3 newRotation = invisibleRotation_.transform.rotation.eulerAngles;
                // Rounds each Euler angle to the nearest 90: 130 gives int(1.94) = 1, so 90; 140
                // gives int(2.06) = 2, so 180; values from 315 up give 360, the same as 0.
                newRotation.x = (int)(newRotation.x / 90 + 0.5f) * 90;
                newRotation.y = (int)(newRotation.y / 90 + 0.5f) * 90;
                newRotation.z = (int)(newRotation.z / 90 + 0.5f) * 90;
                // Each call moves a fifth of the remaining way toward the snapped orientation, so
                // the shown turn eases in over several frames.
                voxelRotation_.transform.localRotation = Quaternion.Lerp(voxelRotation_.transform.localRotation, Quaternion.Euler(newRotation), 0.2f);
            }
        }

        /// <summary>
        /// Returns the rotation currently shown, which may still be mid-ease toward its snapped
        /// target.
        /// </summary>
        public Quaternion GetHandledRotation()
        {
            return voxelRotation_.transform.localRotation;
        }

        private void MakeSequences()
        {
            // Tweens HandShaking -1 to 1 and back forever; Holder goes to x = 2.6sPD, y = 0.8s²PD,
            // a U-shaped arc, e.g. power 0.1 and damper 1 gives (±0.26, 0.08) at the ends and the
            // origin at s = 0.
            shakingSequence_ = DOTween.Sequence();

            HandShaking = -1;
            shakingSequence_
                .Insert(0, DOTween.To(() => HandShaking, (float p) => {
                    HandShaking = p;
                    Holder.transform.localPosition = new Vector3(HandShaking * HandShakingPower * HandShakingDampher * 2.6f, Mathf.Pow(HandShaking, 2) * HandShakingPower * HandShakingDampher * 0.8f);
                }, 1, 0.3f).SetEase(Ease.InOutQuad))
                .SetLoops(-1, LoopType.Yoyo);

            //=================================================
            // Удар рукой
            //=================================================
            hitSequence_ = DOTween.Sequence();

            // Наклон лапки вниз
            hitSequence_
                .Insert(0 * HitDuration, DOTween.To(() => AnimHand.transform.localRotation, (Quaternion p) => {
                    AnimHand.transform.localRotation = p;
                    HandShakingDampher = Mathf.Lerp(HandShakingDampher, 0, 0.2f);
                }, new Vector3(-15, -20, 0), HitDuration * 0.2f).SetEase(Ease.OutQuad));

            // Возврат лапки наверх
            hitSequence_
                .Insert(0.3f * HitDuration, DOTween.To(() => AnimHand.transform.localRotation, (Quaternion p) => {
                    AnimHand.transform.localRotation = p;
                    HandShakingDampher = Mathf.Lerp(HandShakingDampher, 1, 0.2f);
                }, new Vector3(-50, 0, -30), HitDuration * 0.8f).SetEase(Ease.InOutQuad));

            // Отдаление руки
            hitSequence_
                .Insert(0 * HitDuration, DOTween.To(() => HandModel.transform.localPosition, (Vector3 p) => {
                    HandModel.transform.localPosition = p;
                }, new Vector3(0, 0, 0.1f), HitDuration * 0.2f).SetEase(Ease.InOutQuad));

            // Приближение руки
            hitSequence_
                .Insert(0.20f * HitDuration, DOTween.To(() => HandModel.transform.localPosition, (Vector3 p) => {
                    HandModel.transform.localPosition = p;
                }, new Vector3(0, 0, -0.1f), HitDuration * 0.8f).SetEase(Ease.OutBack));

            // Отодвижение предmета
            hitSequence_
                .Insert(0 * HitDuration, DOTween.To(() => AnimItem.transform.localPosition, (Vector3 p) => {
                    AnimItem.transform.localPosition = p;
                }, new Vector3(-0.1f, 0, 0.4f), HitDuration * 0.2f).SetEase(Ease.InQuad));

            // Возврат предмета
            hitSequence_
                .Insert(0.20f * HitDuration, DOTween.To(() => AnimItem.transform.localPosition, (Vector3 p) => {
                    AnimItem.transform.localPosition = p;
                }, new Vector3(0, 0, 0), HitDuration * 0.8f).SetEase(Ease.InQuad));

            // Наклон предмета вниз
            hitSequence_
                .Insert(0 * HitDuration, DOTween.To(() => AnimTool.transform.localRotation, (Quaternion p) => {
                    AnimTool.transform.localRotation = p;
                    HandShakingDampher = Mathf.Lerp(HandShakingDampher, 0, 0.2f);
                }, new Vector3(70, 0, 0), HitDuration * 0.2f).SetEase(Ease.InQuad));

            // Возврат предмета
            hitSequence_
                .Insert(0.2f * HitDuration, DOTween.To(() => AnimTool.transform.localRotation, (Quaternion p) => {
                    AnimTool.transform.localRotation = p;
                    HandShakingDampher = Mathf.Lerp(HandShakingDampher, 1, 0.2f);
                }, new Vector3(0, 0, 0), HitDuration * 0.8f).SetEase(Ease.InOutQuad));

            // Отодвижение предмета
            hitSequence_
                .Insert(0 * HitDuration, DOTween.To(() => AnimTool.transform.localPosition, (Vector3 p) => {
                    AnimTool.transform.localPosition = p;
                }, new Vector3(0.4f, -0.9f, 1.2f), HitDuration * 0.2f).SetEase(Ease.InQuad));

            // Возврат предмета
            hitSequence_
                .Insert(0.2f * HitDuration, DOTween.To(() => AnimTool.transform.localPosition, (Vector3 p) => {
                    AnimTool.transform.localPosition = p;
                }, new Vector3(0.8f, -0.9f, 1.2f), HitDuration * 0.8f).SetEase(Ease.InQuad));

            // OnHit fires at 20%, when the outward motion ends, and OnEndHit at the end of each
            // cycle; the loop is infinite and stays paused until StartHit or SingleHit.
            hitSequence_
                .InsertCallback(0.2f * HitDuration, OnHit).
                InsertCallback(HitDuration, OnEndHit)
                .SetLoops(-1);
            hitSequence_.Pause();

            //=================================================
            // Switch
            //=================================================
            switchSequence_ = DOTween.Sequence();
            // Kept alive after completion so UpdateHandItem can rewind and replay it each switch.
            switchSequence_.SetAutoKill(false);

            // Both targets are captured at build time, so the dip goes 0.3 down and always returns
            // to Holder's position at construction.
            var tempV3 = Holder.transform.localPosition;
            tempV3.y -= 0.3f;
            var beginV3 = Holder.transform.localPosition;
            switchSequence_
                .Insert(0, DOTween.To(() => Holder.transform.localPosition, (Vector3 p) => {
                    Holder.transform.localPosition = p;
                }, tempV3, SwitchDuration * 0.5f).SetEase(Ease.InQuad));
            switchSequence_
                .Insert(SwitchDuration * 0.5f, DOTween.To(() => Holder.transform.localPosition, (Vector3 p) => {
                    Holder.transform.localPosition = p;
                }, beginV3, SwitchDuration * 0.5f).SetEase(Ease.OutQuad));
            // The held view is swapped at the midpoint, while the hand is at its lowest.
            switchSequence_
                .InsertCallback(SwitchDuration * 0.5f, SwitchArticul);
            switchSequence_.Pause();
        }
        /// <summary>
        /// Clears any pending stop so the loop keeps going; an already playing sequence is left
        /// running.
        /// </summary>
        public void StartHit()
        {
            if (stopHit_)
                stopHit_ = false;
            if (!hitSequence_.IsPlaying())
                hitSequence_.Play();
        }
        /// <summary>
        /// Does not cut a swing short; OnEndHit pauses at the end of the current cycle.
        /// </summary>
        public void StopHit()
        {
            stopHit_ = true;
        }
        public void UpdateHandItem(int ArticulId)
        {
            // Rewinding restarts the dip even if a switch is already in progress; NewArticul is
            // read later, by the midpoint callback.
            switchSequence_.Rewind(true);
            switchSequence_.Play();
            NewArticul = ArticulId;
        }

        private void SwitchArticul()
        {
            // Repeated requests for the item already shown do nothing.
            if (NewArticul == oldArticul)
                return;
            oldArticul = NewArticul;

            // Whatever kind of view was held before is torn down and the bare arm is shown before
            // the new one is chosen.
            if (Hold != null)
            {
                UnityEngine.Object.Destroy(Hold);
                Hold = null;
            }

            if (instrumentView_ != null)
            {
                instrumentView_.Dispose();
                instrumentView_ = null;
            }

            if (articulView_ != null)
            {
                articulView_.Dispose();
                articulView_ = null;
            }

            HandModel.SetActive(true);

            ArtikulsEntries artikul;
            // An unknown ID leaves the bare arm with a 0.2 hit time; a known entry that is null or
            // has id 0 also leaves the bare arm but keeps the previous HitDuration.
            if (!ContentMap.Artikuls.TryGetValue(NewArticul, out artikul))
            {
                HitDuration = 0.2f;
                return;
            }

            if (artikul != null && artikul.id != 0)
            {
                var modelID = artikul.model_id;
                var voxelID = (ushort)artikul.voxel_id;
                HitDuration = 0.25f;
                // A model ID takes priority, then a voxel, then the atlas sprite; each of these
                // hides the arm.
                if (modelID != 0)
                {
                    instrumentView_ = new InstrumentView(modelID, true);
                    instrumentView_.View.transform.SetParent(AnimTool.transform);
                    instrumentView_.View.transform.localPosition = new Vector3(0f, 0f, 0f);
                    instrumentView_.View.transform.localRotation = Quaternion.Euler(0f, 80f, 0f);
                    instrumentView_.View.transform.localScale = Vector3.one * 1f;
                    instrumentView_.View.layer = GameConstants.WEAPON_LAYER;

                    HandModel.SetActive(false);
                }
                else if (voxelID != 0)
                {
                    Hold = VoxelSingleRenderer.RenderVoxel(NewArticul, voxelRotation_.transform);
                    // The offset centres the unit-sized voxel render on the rotation pivot, and
                    // both rotations are reset so a new voxel starts upright.
                    Hold.transform.localPosition = -0.5f * Vector3.one;
                    Hold.layer = GameConstants.WEAPON_LAYER;
                    invisibleRotation_.transform.rotation = voxelRotation_.transform.localRotation = Quaternion.identity;

                    HandModel.SetActive(false);
                }
                else
                {
                    articulView_ = new ArtikulView(NewArticul);
                    articulView_.View.transform.SetParent(AnimTool.transform);
                    articulView_.View.transform.localPosition = new Vector3(0f, 0.25f, 0f);
                    articulView_.View.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                    articulView_.View.transform.localScale = Vector3.one * 0.6f;
                    HandModel.SetActive(false);
                    HitDuration = 0.2f;
                }
            }
        }

        /// <summary>
        /// Subscriber exceptions are logged here so they do not escape into the tween callback.
        /// </summary>
        private void OnHit()
        {
            try
            {
                if (HitEvent != null)
                    HitEvent(this, null);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Pauses only when a stop was requested, then clears the flag for the next start.
        /// </summary>
        private void OnEndHit()
        {
            if (stopHit_)
            {
                stopHit_ = false;
                hitSequence_.Pause();
            }
        }

        private void OnEndSwitch()
        {

        }
        /// <summary>
        /// Setting stopHit_ before playing makes exactly one cycle run; if the sequence is already
        /// playing nothing changes.
        /// </summary>
        public void SingleHit()
        {
            if (!hitSequence_.IsPlaying())
            {
                stopHit_ = true;
                hitSequence_.Play();
            }
        }
    }
}
