using UnityEngine;

namespace TelnoFen.MagicCraft.Actors
{
    /// <summary>
    /// What the local player is doing, as the network sends it: where it stands, where it looks
    /// (Euler angles), the item in its hand and whether it digs.
    /// </summary>
    public class PlayerStatus : Singleton
    {
        public Vector3 position;
        public Vector3 rotation;
        public ushort handArtikul;
        public bool isDigging;
    }
}
