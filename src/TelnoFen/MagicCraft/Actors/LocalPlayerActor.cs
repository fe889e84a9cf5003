using UnityEngine;

namespace TelnoFen.MagicCraft.Actors
{
    /// <summary>
    /// The player at this client, moved by its PlayerController.
    /// </summary>
    public class LocalPlayerActor : ActorBase
    {
        public LocalPlayerActor(GameObject gameObject, int userId) : base(gameObject, userId)
        {
        }
    }
}
