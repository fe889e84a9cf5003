namespace SpawnerInstrument
{
    /// <summary>
    /// Engine settings the game's objects share: the layer of what the hand holds, which only the
    /// weapon camera renders.
    /// </summary>
    public static class GameConstants
    {
        public const int WEAPON_LAYER = 8;
    }
}
