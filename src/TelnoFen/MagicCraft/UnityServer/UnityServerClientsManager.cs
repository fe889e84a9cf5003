/*
 * A concrete client manager for the Unity server that adds nothing to its base class.
 */
using Interlace.Amf;
using UnityEngine;

namespace TelnoFen.MagicCraft.UnityServer
{
    public class UnityServerClientsManager : UnityServerClientsManagerBase
    {
        public UnityServerClientsManager()
        {
        }
    }
}
