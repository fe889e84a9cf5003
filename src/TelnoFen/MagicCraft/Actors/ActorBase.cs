using UnityEngine;

namespace TelnoFen.MagicCraft.Actors
{
    /// <summary>
    /// A player in the world: its object and the user it is.
    /// </summary>
    public class ActorBase
    {
        public GameObject GameObject;
        public int UserId;

        public ActorBase(GameObject gameObject, int userId)
        {
            GameObject = gameObject;
            UserId = userId;
        }
    }
}
