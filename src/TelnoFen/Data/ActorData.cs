using UnityEngine;

namespace TelnoFen.Data
{
    /// <summary>
    /// Another player on a common island as the server announces it: who it is, how it looks and
    /// where it appeared.
    /// </summary>
    public class ActorData
    {
        public int userId;
        public string persId;
        public string nickname;
        public int skinId;
        public Vector3 spawnPosition;
        public ushort handArtikul;
    }
}
