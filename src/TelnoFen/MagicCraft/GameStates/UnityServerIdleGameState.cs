using Animator;
using AssetBundles;
using TelnoFen;
using TelnoFen.Core.Settings;
using TelnoFen.Infrastructure;
using TelnoFen.Infrastructure.Utils;
using TelnoFen.MagicCraft;
using TelnoFen.VoxelEngine;
using UI.Chat;
using UnityEngine;

namespace TelnoFen.MagicCraft.GameStates
{
    /// <summary>
    /// Idle state that derives straight from GameState.
    /// </summary>
    public class UnityServerIdleGameState : GameState
    {
        public UnityServerIdleGameState()
        {
        }
    }
}
