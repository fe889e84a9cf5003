/*
 * A game state for voxel generation that declares no fields and overrides OnDataLoaded with an
 * empty body, so nothing happens here once loading finishes.
 */
using TelnoFen;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.GameStates;
using TelnoFen.MagicCraft.Targeting;
using TelnoFen.VoxelEngine;
using Interlace.Amf;
using UnityEngine;

public class VoxelGeneratorGameState : GameState
{
    public VoxelGeneratorGameState()
    {
    }

    public override void OnDataLoaded()
    {
    }
}
