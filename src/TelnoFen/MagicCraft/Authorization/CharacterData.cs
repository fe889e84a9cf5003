namespace TelnoFen.MagicCraft.Authorization
{
    /// <summary>
    /// A character of the player on a realm, as the server list names it.
    /// </summary>
    public class CharacterData
    {
        public string characterId;
        public string name;
        public string realmId;
    }
}
