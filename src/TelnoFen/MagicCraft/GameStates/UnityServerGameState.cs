using Animator;
using AssetBundles;
using TelnoFen;
using TelnoFen.Core.Settings;
using TelnoFen.Infrastructure;
using TelnoFen.Infrastructure.Utils;
using TelnoFen.MagicCraft;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Inputs;
using TelnoFen.MagicCraft.UnityServer;
using TelnoFen.VoxelEngine;
using UI.Chat;
using UnityEngine;

namespace TelnoFen.MagicCraft.GameStates
{
	/// <summary>
	/// Game state built on UnityServerBaseGameState.
	/// </summary>
	public class UnityServerGameState : UnityServerBaseGameState
	{
        public UnityServerGameState()
		{
		}
	}
}
