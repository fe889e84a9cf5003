using Animator;
using TelnoFen.Core.Settings;
using TelnoFen.Infrastructure;
using TelnoFen.Infrastructure.Settings;
using TelnoFen.Infrastructure.Utils;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.MagicCraft.Authorization;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Dungeon;
using TelnoFen.MagicCraft.GameStates.VoxelMap;
using TelnoFen.MagicCraft.Lua;
using TelnoFen.MagicCraft.Targeting;
using TelnoFen.MagicCraft.Workshop;
using TelnoFen.VoxelEngine;
using Interlace.Amf;
using UnityEngine;

namespace TelnoFen.MagicCraft.UnityServer
{
    /// <summary>
    /// Singleton entry point for UnityServer management.
    /// </summary>
    public class UnityServerManager : Singleton
    {
        public UnityServerManager()
        {
        }
    }
}
