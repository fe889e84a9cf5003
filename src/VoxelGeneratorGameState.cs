using AssetBundles;
using TelnoFen;
using TelnoFen.Core.Settings;
using TelnoFen.Infrastructure;
using TelnoFen.Infrastructure.Backgrounds;
using TelnoFen.Infrastructure.Settings;
using TelnoFen.Infrastructure.Utils;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Dungeon;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.MagicCraft.Init;
using TelnoFen.MagicCraft.Lua;
using TelnoFen.MagicCraft.Targeting;
using TelnoFen.MagicCraft.Workshop;
using TelnoFen.VoxelEngine;
using Dungeons;
using Interlace.Amf;
using UI.Chat;
using UnityEngine;

/// <summary>
/// Game state in the global namespace; OnDataLoaded is overridden to do nothing.
/// </summary>
public class VoxelGeneratorGameState : GameState
{
    public VoxelGeneratorGameState()
    {
    }

    public override void OnDataLoaded()
    {
    }
}
