namespace TelnoFen.MagicCraft
{
    /// <summary>
    /// Values shared across game states: build versions, the multiplayer server's address (set
    /// from the command line in Enter) and the island being visited.
    /// </summary>
    public static class DataStorage
    {
        public static string version;
        public static string releaseVersion;

        public static string unetUrl = "127.0.0.1";
        public static int unetPort = 7777;
        /// <summary>
        /// Seconds between network updates.
        /// </summary>
        public static float updateRate = 0.1f;
        public static int maxConnections = 16;
        public static string rpc;

        public static string otherPlayerId;
        public static string otherPlayerName;

        /// <summary>
        /// Seconds left in a PvP round from which the countdown shows as ending.
        /// </summary>
        public static int pvpStopThreshold = 10;
    }
}
