/*
 * Carries the acting actor and its target for the actor interaction events.
 */
using System;

namespace TelnoFen.MagicCraft.Actors
{
	public class ActorEventArgs : EventArgs
	{
		public ActorBase Actor;
		public ActorBase Target;

		public ActorEventArgs(ActorBase actor, ActorBase target)
		{
			Actor = actor;
			Target = target;
		}
	}
}
