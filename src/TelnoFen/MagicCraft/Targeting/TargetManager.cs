/*
 * Picks targets for the local player among the remote players. Update drops a current target that
 * leaves max range, refreshes the NGUI target panel and keeps the targets list in step with
 * PlayerManager.RemotePlayerActors. SelectNextTargetByDistance sorts that list by distance and
 * steps through it, while the ray-cast and nearest-point lookups return new Target objects without
 * changing CurrentTarget. ValidateAttack accepts only an on-screen target within melee distance.
 * The constructor reads the range from ClientSettings and registers itself with VoxelDebug.
 */
using System.Collections.Generic;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.VoxelEngine;
using UnityEngine;

namespace TelnoFen.MagicCraft.Targeting
{
    public class TargetManager
    {
        private PlayerManager playerManager_;
        private CameraManager cameraManager_;
        private NGUIManager nguiManager_;
        private VoxelDebug voxelDebug_;

        private List<Target> targets = null;
        public  Target CurrentTarget = null;
        public  ActorsInteraction actorsInteraction;
        /// <summary>
        /// An index into the targets list as sorted by the last selection.
        /// </summary>
        private int SelectedTargetId = 0;

        /// <summary>
        /// Placeholder defaults; the constructor replaces both with ClientSettings values.
        /// </summary>
        public float TargetingMinDistance = 1.0f;
        public float TargetingMaxDistance = 30.0f;

        public TargetManager(PlayerManager playerManager)
        {
            TargetingMinDistance = Content.ContentMap.ClientSettings.targetDistanceMin;
            TargetingMaxDistance = Content.ContentMap.ClientSettings.targetDistanceMax;
            playerManager_ = playerManager;
            SingletonManager.Get(out voxelDebug_);
            SingletonManager.Get(out cameraManager_);
            SingletonManager.Get(out nguiManager_);
            voxelDebug_.targetManager = this;
            targets = new List<Target>();
        }

        public LocalPlayerActor PlayerActor { get { return playerManager_ == null ? null : playerManager_.PlayerActor; } }

        public bool ValidateAttack()
        {
            // IsTargetInCamera returns false for a null target, so with no target selected
            // ValidateAttack returns false.
            if(IsTargetInCamera(cameraManager_.PlayerCamera, CurrentTarget))
            {
                CurrentTarget.CalculateDistance(PlayerActor.GameObject.transform);

                // Strictly less than the melee distance; a target exactly at the limit fails.
                if (CurrentTarget.Distance < Content.ContentMap.ClientSettings.interactionMeleeCombatDistance)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each call steps from the current target to the next entry in distance order; the first
        /// call, and a call after the last entry, take the nearest one.
        /// </summary>
        public void SelectNextTargetByDistance()
        {
            if (targets.Count == 0)
                return;

            foreach (var target in targets)
            {
                target.CalculateDistance(PlayerActor.GameObject.transform);
            }

            targets.Sort(CompareOrder);

            // FindIndex gives -1 when there is no current target or it is no longer listed, and +1
            // turns that into index 0, the nearest. Example: with 3 targets and the current one at
            // index 2, (2+1) % 3 = 0 wraps back to the nearest.
            SelectedTargetId = targets.FindIndex(target => CurrentTarget != null && target.TargetActor == CurrentTarget.TargetActor) + 1;
            SelectedTargetId %= targets.Count;

            var NearestTarget = targets[SelectedTargetId];
            // Out of range, selection restarts from the nearest target, skipping any closer than
            // the minimum distance; when that one is out of range too, nothing is selected.
            if (OutOfRange(NearestTarget))
            {
                SelectedTargetId = 0;
                NearestTarget = targets[SelectedTargetId];

                // Example: with distances [0.5, 4, 40], min 1 and max 30, index 0 is too close,
                // the loop moves on to 4, which is in range and gets selected.
                while (NearestTarget.Distance < TargetingMinDistance && SelectedTargetId + 1 < targets.Count)
                {
                    NearestTarget = targets[++SelectedTargetId];
                }
                if (OutOfRange(NearestTarget))
                {
                    NearestTarget = null;
                }
            }

            CurrentTarget = NearestTarget;
        }

        private bool OutOfRange(Target target)
        {
            // Both limits are inclusive for being in range: a target at exactly the min or max
            // distance is accepted.
            return target.Distance < TargetingMinDistance || target.Distance > TargetingMaxDistance;
        }

        /// <summary>
        /// Sorts by ascending distance and treats null entries as equal to anything.
        /// </summary>
        private int CompareOrder(Target A, Target B)
        {
            if (A != null && B != null)
            {
                if (A.Distance < B.Distance)
                    return -1;
                else if (A.Distance > B.Distance)
                    return 1;
            }
            return 0;
        }

        private bool CheckDistance()
        {
            if (CurrentTarget.TargetTransform == null)
            {
                return false;
            }

            Vector3 pos1 = PlayerActor.GameObject.transform.position;
            Vector3 pos2 = CurrentTarget.TargetTransform.position;

            return Vector3Utils.CheckIfWithinDistance(pos1, pos2, TargetingMaxDistance);
        }

        /// <summary>
        /// Drops a target that leaves max range, refreshes the UI, then rebuilds the list when the
        /// remote players change.
        /// </summary>
        public void Update()
        {
            if (PlayerActor != null)
            {
                if (CurrentTarget != null && CurrentTarget.TargetTransform != null)
                {
                    if (!CheckDistance())
                    {
                        if (actorsInteraction != null)
                        {
                            // The interaction is told about the lost target before CurrentTarget
                            // is cleared, so it still receives the actor.
                            actorsInteraction.HandleTargetLost(PlayerActor, CurrentTarget.TargetActor);
                        }
                        CurrentTarget = null;
                    }
                }
            }

            if (CurrentTarget == null || CurrentTarget.TargetTransform == null)
            {
                nguiManager_.RemoveTarget();
            }
            else
            {
                var remote = CurrentTarget.TargetActor as RemotePlayerActor;
                // Only remote players update the panel; another kind of target leaves the panel as
                // it was.
                if (remote != null)
                    nguiManager_.SetTarget(remote.Nickname, remote.PersId);
            }
            
            // Rebuilt when a player joins or leaves, also when one takes another's place.
            if (playerManager_.RemotePlayerActors.Count != targets.Count
                || !targets.TrueForAll(target => playerManager_.RemotePlayerActors.ContainsValue(target.TargetActor as RemotePlayerActor)))
            {
                targets.Clear();
                foreach (var Pair in playerManager_.RemotePlayerActors)
                {
                    targets.Add(new Target(Pair.Value));
                }
            }
        }

        public bool IsTargetInCamera(Camera camera, Target target)
        {
            if (camera == null || target == null || target.TargetTransform == null)
                return false;
            Vector3 pos = camera.WorldToScreenPoint(target.TargetTransform.position);
            // z > 0 means in front of the camera; the screen edges themselves count as outside.
            return pos.z > 0 && pos.x > 0 && pos.x < Screen.width &&
                   pos.y > 0 && pos.y < Screen.height;
        }

        public Target GetTargetByRayCast(Ray ray)
        {
            Target target = null;
            RaycastHit hit;
            // The ray stops at the max distance, and the min distance is not applied here.
            if (Physics.Raycast(ray, out hit, TargetingMaxDistance))
            {
                var hierarchy = hit.transform.GetComponentInParent<PlayerHierarchy>();
                if (hierarchy != null && hierarchy.Actor != null)
                {
                    target = new Target(hierarchy.Actor);
                }
            }
            if (target != null)
            {
                target.CalculateDistance(PlayerActor.GameObject.transform);
            }
            return target;
        }

        public Target GetTargetByDistance(Vector3 point)
        {
            // The squared limits are compared with sqrMagnitude, which avoids a square root.
            // Example: min 1 and max 30 give 1 and 900.
            var innerRange = TargetingMinDistance * TargetingMinDistance;
            var outerRange = TargetingMaxDistance * TargetingMaxDistance;

            Target target = null;
            ActorBase targetActor = null;
            var minDistSqr = float.MaxValue;

            foreach (var actor in playerManager_.RemotePlayerActors)
            {
                var diff = actor.Value.GameObject.transform.position - point;
                float distSqr = diff.sqrMagnitude;

                if ((innerRange <= distSqr) && (distSqr <= outerRange))
                {
                    if (minDistSqr > distSqr)
                    {
                        targetActor = actor.Value;
                        minDistSqr = distSqr;
                    }
                }
            }
            if (targetActor != null)
            {
                // Distance is left unset on the returned target until CalculateDistance is called.
                target = new Target(targetActor);
            }
            return target;
        }
    }
}
