namespace TelnoFen.MagicCraft.Models
{
    /// <summary>
    /// One running copy (fork) of a common PvP island: the island id in ContentMap.CommonIslands,
    /// its players, the server timestamp it ends at, and how many seconds before the end joining
    /// is forbidden (0: never).
    /// </summary>
    public class PVPInstanceModel
    {
        public int islandId;
        public string forkId;
        public int players;
        public int endTime;
        public int forbidTimeLeft;
    }
}
