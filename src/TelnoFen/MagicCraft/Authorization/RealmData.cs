using System.Collections.Generic;

namespace TelnoFen.MagicCraft.Authorization
{
    /// <summary>
    /// A realm (game server) of the server list and the player's characters on it; url is known
    /// once the realm has been entered.
    /// </summary>
    public class RealmData
    {
        public string id;
        public string name;
        public string location;
        public string url;
        public List<CharacterData> characters = new List<CharacterData>();

        public void AddCharacter(CharacterData character)
        {
            characters.Add(character);
        }
    }
}
