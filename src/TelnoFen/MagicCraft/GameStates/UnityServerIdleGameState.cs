/*
 * A game state with only an empty constructor, so everything it does comes from GameState itself.
 */
using TelnoFen;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.VoxelEngine;
using UnityEngine;

namespace TelnoFen.MagicCraft.GameStates
{
    public class UnityServerIdleGameState : GameState
    {
        public UnityServerIdleGameState()
        {
        }
    }
}
