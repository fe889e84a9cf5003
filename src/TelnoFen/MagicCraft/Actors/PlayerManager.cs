using System;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Managers;
using TelnoFen.MagicCraft.Targeting;
using TelnoFen.ShapeEngine;
using TelnoFen.VoxelEngine;
using UnityEngine;

namespace TelnoFen.MagicCraft.Actors
{
    /// <summary>
    /// The local player: its object with the PlayerController carrying the player's camera, and
    /// the hand under that camera, made at Init and held still until StartPlayerController stands
    /// it at the spawn point (the server's, else the client settings' one).
    /// </summary>
    public class PlayerManager : PlayerManagerBase
    {
        public PlayerController PlayerController { get; private set; }
        public LocalPlayerActor PlayerActor { get; private set; }
        public TargetManager TargetManager;

        /// <summary>
        /// The user the player aims at, -1 for none.
        /// </summary>
        public int TargetUserId { get; private set; }

        private CameraManager cameraManager_;

        public override void Init()
        {
            base.Init();
            SingletonManager.Get(out cameraManager_);
            var player = new GameObject("Player");
            PlayerController = player.AddComponent<PlayerController>();
            PlayerController.Init(cameraManager_.PlayerCamera);
            PlayerController.SetEnabledPlease(this, false);
            PlayerController.handController = new HandController(cameraManager_, PlayerController);
            PlayerActor = new LocalPlayerActor(player, 0);
            TargetUserId = -1;
        }

        /// <summary>
        /// Targets are chosen among the other players once the client settings are in.
        /// </summary>
        public override void OnDataLoaded()
        {
            TargetManager = new TargetManager(this);
        }

        public void StartPlayerController()
        {
            SlotManager slotManager;
            SingletonManager.TryGet(out slotManager);
            Vector3 position = slotManager != null ? slotManager.playerSpawnPosition : Vector3.zero;
            Vector3 rotation = slotManager != null ? slotManager.playerSpawnRotation : Vector3.zero;
            if (position == Vector3.zero)
            {
                position = ShapeManager.ParseVector(ContentMap.ClientSettings.spawnPosition);
                rotation = ShapeManager.ParseVector(ContentMap.ClientSettings.spawnRotation);
            }
            PlayerController.Place(position, rotation);
            VoxelDebug voxelDebug;
            if (SingletonManager.TryGet(out voxelDebug))
                voxelDebug.playerController = PlayerController;
            PlayerController.SetEnabledPlease(this, true);
            Log.Info("Player starts at {0}", position);
            if (unet_ != null)
            {
                PlayerActor.UserId = unet_.PlayerId;
                if (TargetManager != null && TargetManager.actorsInteraction != null)
                    TargetManager.actorsInteraction.TargetAttacked += HandleTargetAttacked;
            }
        }

        /// <summary>
        /// On a common island the server learns whom the player aims at.
        /// </summary>
        public void UpdateTarget(int userId)
        {
            TargetUserId = userId;
            if (unet_ != null)
                unet_.SendPlayerTarget(userId);
        }

        public override void Dispose()
        {
            if (TargetManager != null && TargetManager.actorsInteraction != null)
                TargetManager.actorsInteraction.TargetAttacked -= HandleTargetAttacked;
            base.Dispose();
        }

        protected override void Update()
        {
            base.Update();
            if (TargetManager != null)
                TargetManager.Update();
        }

        private void HandleTargetAttacked(object sender, ActorEventArgs e)
        {
            unet_.SendPlayerAttack(e.Target.UserId);
        }
    }
}
