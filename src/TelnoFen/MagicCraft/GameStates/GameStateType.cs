/*
 * Flags enum of game states with one bit each, plus Use* masks that group states sharing a
 * feature; a state has the feature when (state & mask) != 0.
 */
using System;

namespace TelnoFen.MagicCraft.GameStates
{
    [Flags]
    public enum GameStateType
    {
        Undefined               = 0x0001,
        UnityServerIdle         = 0x0002,
        UnityServer             = 0x0004,
        LoadSession             = 0x1000,
        InitSession             = 0x2000,
        StopGame                = 0x4000,
        
        /// <summary>
        /// Bit values are not in declaration order: the session states above use 0x1000 to 0x4000,
        /// so new bits must avoid those.
        /// </summary>
        Enter                   = 0x0008,
        MainMenu                = 0x0010,
        OfflineSandbox          = 0x0020,
        LimboIsland             = 0x0040,
        PrivateIsland           = 0x0080,
        CommonIsland            = 0x0100,
        OtherPlayerIsland       = 0x0200,
        VoxelGenerator          = 0x0400,

        WindowsDebug            = 0x0800,

        /// <summary>
        /// Example: PrivateIsland is 0x0080, and 0x0080 &amp; UseInGameMenu is nonzero, so it uses
        /// the in-game menu.
        /// </summary>
        UseInGameMenu           = MainMenu | OfflineSandbox | PrivateIsland | CommonIsland | OtherPlayerIsland,
        UseVoxels               = UnityServer | OfflineSandbox | PrivateIsland | CommonIsland | OtherPlayerIsland,
        /// <summary>
        /// Built from UseVoxels, so it also covers UnityServer.
        /// </summary>
        UseActors               = UseVoxels | MainMenu,
        UsePlayer               = OfflineSandbox | PrivateIsland | CommonIsland | OtherPlayerIsland,
        UsePVPManager           = LimboIsland | PrivateIsland | CommonIsland | OtherPlayerIsland | InitSession,

        /// <summary>
        /// An alias with the same value as Enter.
        /// </summary>
        NoData                  = Enter,
        UseLua          = PrivateIsland | OtherPlayerIsland,
        UseServer       = LimboIsland | InitSession,
    }
}
