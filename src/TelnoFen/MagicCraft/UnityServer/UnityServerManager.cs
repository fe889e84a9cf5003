/*
 * Registers as a singleton in the Unity server namespace but defines only an empty constructor, so
 * it holds no state or logic.
 */
using TelnoFen.Infrastructure;
using TelnoFen.MagicCraft.Actors;
using TelnoFen.MagicCraft.Authorization;
using TelnoFen.MagicCraft.Content;
using TelnoFen.MagicCraft.Targeting;
using TelnoFen.VoxelEngine;
using Interlace.Amf;
using UnityEngine;

namespace TelnoFen.MagicCraft.UnityServer
{
    public class UnityServerManager : Singleton
    {
        public UnityServerManager()
        {
        }
    }
}
