using System.Collections.Generic;

namespace TelnoFen.MagicCraft.Authorization
{
    /// <summary>
    /// The server list: realms and the player's characters, each by id.
    /// </summary>
    public class ServerInfo
    {
        public Dictionary<string, RealmData> realms = new Dictionary<string, RealmData>();
        public Dictionary<string, CharacterData> characters = new Dictionary<string, CharacterData>();
    }
}
