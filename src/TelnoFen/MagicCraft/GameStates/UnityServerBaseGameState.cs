/*
 * Abstract base for the Unity server game states. It adds nothing to GameState beyond a protected
 * empty constructor.
 */
using TelnoFen;
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.UnityServer;
using TelnoFen.VoxelEngine;
using UnityEngine;

namespace TelnoFen.MagicCraft.GameStates
{
    public abstract class UnityServerBaseGameState : GameState
    {
        protected UnityServerBaseGameState()
        {
        }
    }
}
