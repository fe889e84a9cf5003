/*
 * Turns pointer clicks into targeting and attack events. HandleClick casts a ray from the player
 * camera through TargetManager. On a new target it stores the target, passes the target's UserId
 * to PlayerManager and raises ActorTargetClicked. HandleClickCombat raises TargetAttacked when
 * TargetManager validates the attack. The constructor registers this instance with TargetManager.
 * HandleTargetLost and HandleTargetSwitch turn target changes into events.
 */
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Targeting;
using System;
using UnityEngine;

namespace TelnoFen.MagicCraft.Actors
{
	public class ActorsInteraction
	{
		private CameraManager cameraManager_;
		private PlayerManager playerManager_;
		private TargetManager targetManager_;

		public event EventHandler<ActorEventArgs> ActorTargetClicked;
		public event EventHandler<ActorEventArgs> ActorTargetSwitched;
		public event EventHandler<ActorEventArgs> ActorTargetLost;
		public event EventHandler<ActorEventArgs> TargetAttacked;

		public ActorsInteraction()
		{
			SingletonManager.Get(out cameraManager_);
			SingletonManager.Get(out playerManager_);

			targetManager_ = playerManager_.TargetManager;

			// Without a TargetManager, both click handlers do nothing after building the ray.
			if (targetManager_ != null) targetManager_.actorsInteraction = this;
		}

        public void HandleClick(object sender, InputEventArgs args)
		{
			var ray = cameraManager_.PlayerCamera.ScreenPointToRay(args.pointerPosition);

			if (targetManager_ != null)
			{
				var newTarget = targetManager_.GetTargetByRayCast(ray);

				if (newTarget != null)
				{
					// Clicking the player who is already targeted (same UserId) returns before
					// args.used is set. The click is left unconsumed and no event fires.
					if (targetManager_.CurrentTarget != null && targetManager_.CurrentTarget.TargetActor.UserId == newTarget.TargetActor.UserId) return;

					// Marks the click as consumed only when the target really changes.
					args.used = true;

					targetManager_.CurrentTarget = newTarget;
					playerManager_.UpdateTarget(newTarget.TargetActor.UserId);

					if (ActorTargetClicked != null) ActorTargetClicked(this, new ActorEventArgs(targetManager_.PlayerActor, newTarget.TargetActor));
				}
			}
        }


		public void HandleClickCombat(object sender, InputEventArgs args)
		{
			if (targetManager_ != null && targetManager_.ValidateAttack())
			{
				// The attacker is taken from playerManager_.PlayerActor, while HandleClick takes
				// it from targetManager_.PlayerActor.
				if (TargetAttacked != null) TargetAttacked(this, new ActorEventArgs(playerManager_.PlayerActor, targetManager_.CurrentTarget.TargetActor));
			}
		}

		public void HandleTargetLost(ActorBase actor, ActorBase target)
		{
			// Passes -1 to UpdateTarget in place of the UserId that HandleClick passes when a
			// target is selected.
			playerManager_.UpdateTarget(-1);

			if (ActorTargetLost != null) ActorTargetLost(this, new ActorEventArgs(actor, target));
		}

		public void HandleTargetSwitch(ActorBase actor, ActorBase target)
		{
			if (ActorTargetSwitched != null) ActorTargetSwitched(this, new ActorEventArgs(actor, target));
		}
	}
}
