/*
 * Pairs an actor with its transform, captured once at construction, and caches the distance
 * computed by CalculateDistance; Distance stays 0 until that method is called.
 */
using UnityEngine;
using TelnoFen.MagicCraft.Actors;

namespace TelnoFen.MagicCraft.Targeting
{
    public class Target
    {
        public ActorBase TargetActor;
        public Transform TargetTransform;
        public float     Distance;

        public Target(ActorBase actor)
        {
            TargetActor = actor;
            TargetTransform = actor.GameObject.transform;
        }

        public void CalculateDistance(Transform transform)
        {
            Distance = (TargetTransform.position - transform.position).magnitude;
        }
    }
}
